/*
 * Each time the object is enabled, a fresh coroutine hides it again after the serialized number of
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class HideAfter : MonoBehaviour {

    [SerializeField]
    private float after;

    void OnEnable()
    {
        StartCoroutine(WaitThenHide(after));
    }

    private IEnumerator WaitThenHide(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        gameObject.SetActive(false);        
    }
}
