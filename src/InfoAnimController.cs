/*
 * Shows a short message by setting its text and playing its animation. The last object to run
 * Awake becomes Instance, and ShowLocalizedInfo looks the text up by id through Localizer before
 * playing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class InfoAnimController : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private Text text;

    private static InfoAnimController infoAnimController;

    public static InfoAnimController Instance()
    {
        return infoAnimController;
    }

    void Awake()
    {
        infoAnimController = this;
    }


    public void ShowInfo(string s)
    {
        text.text = s;
        anim.Play();
    }

    public void ShowLocalizedInfo(string id)
    {
        text.text = Localizer.String(id, false);
        anim.Play();
    }
}
