/*
 * A short-lived pooled indicator. Indicate shows exactly one icon for the given type, writes
 * "+amount" into the active Text children and fires the Animator's "Grab" trigger. About three
 * seconds later it hides the icons and returns the object to ObjectPoolManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AmmoPickupUI : MonoBehaviour
{
    [SerializeField]
    private GameObject health;
    [SerializeField]
    private GameObject grenade;
    [SerializeField]
    private GameObject smg;
    [SerializeField]
    private GameObject shotgun;
    [SerializeField]
    private GameObject rifle;

    public void Indicate(IndicatorType type, int amount)
    {
        // All icons are switched off first, so an instance reused from the pool doesn't keep the
        // previous icon.
        health.SetActive(false);
        grenade.SetActive(false);
        smg.SetActive(false);
        shotgun.SetActive(false);
        rifle.SetActive(false);
        switch (type)
        {
        case IndicatorType.HEALTH:
            health.SetActive(true);
            break;
        case IndicatorType.GRENADE:
            grenade.SetActive(true);
            break;
        case IndicatorType.SMG:
            smg.SetActive(true);
            break;
        case IndicatorType.SHOTGUN:
            shotgun.SetActive(true);
            break;
        case IndicatorType.RIFLE:
            rifle.SetActive(true);
            break;
        }
        // Passing false skips inactive objects, so only texts under the icon just shown, plus any
        // always-active ones, are written. For example, an amount of 25 shows "+25".
        foreach (Text t in GetComponentsInChildren<Text>(false))
        {
            t.text = string.Format("+{0}", amount);
        }
        GetComponentInChildren<Animator>().SetTrigger("Grab");
        StartCoroutine(WaitThenRecycle(3f));
    }

    private IEnumerator WaitThenRecycle(float waitTime)
    {
        yield return Util.WaitForSeconds(waitTime, 0.1f);
        // Icons are reset before the object goes back to the pool.
        health.SetActive(false);
        grenade.SetActive(false);
        smg.SetActive(false);
        shotgun.SetActive(false);
        rifle.SetActive(false);
        ObjectPoolManager.DestroyPooled(gameObject);
    }

    public enum IndicatorType
    {
        HEALTH,
        GRENADE,
        SMG,
        SHOTGUN,
        RIFLE,
    }
}
