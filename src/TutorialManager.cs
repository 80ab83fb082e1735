using UnityEngine;

/// <summary>
/// The tutorial match: it follows what the player has done (moved far enough, shot long enough, picked
/// up an SMG, put on armour); once all is done the tutorial counts as done and the match ends. There
/// is none outside the tutorial.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    private const float moveDistance = 10f;
    private const float shootTime = 1f;

    private float moved;
    private float shot;
    private bool pickedUpSMG;
    private bool pickedUpArmor;
    private bool finished;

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
        moved += distance;
        CheckDone();
    }

    public void PlayerShot(float time)
    {
        shot += time;
        CheckDone();
    }

    public void PlayerPickedUpArmor()
    {
        pickedUpArmor = true;
        CheckDone();
    }

    public void PlayerPickedUpSMG()
    {
        pickedUpSMG = true;
        CheckDone();
    }

    private void CheckDone()
    {
        if (finished || moved < moveDistance || shot < shootTime || !pickedUpSMG || !pickedUpArmor)
            return;
        finished = true;
        GameController.SetDoneTutorial();
        MatchManager.Instance().EndMatch();
    }
}
