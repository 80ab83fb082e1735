using UnityEngine;

/// <summary>
/// The tutorial match: it follows what the player has done. There is none outside the tutorial.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    private static TutorialManager tutorialManager;

    public static TutorialManager Current()
    {
        return tutorialManager;
    }

    void Awake()
    {
        tutorialManager = this;
    }

    public void PlayerMoved(float distance)
    {
        // TODO [11]
    }

    public void PlayerShot(float time)
    {
        // TODO [11]
    }

    public void PlayerPickedUpArmor()
    {
        // TODO [11]
    }

    public void PlayerPickedUpSMG()
    {
        // TODO [11]
    }
}
