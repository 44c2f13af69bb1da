/*
 * Keeps its GameObject active at Start only when _showWhenValueIs is false.
 */
using UnityEngine;

public class DemoVisibility : MonoBehaviour {
    [SerializeField]
    private bool _showWhenValueIs;

    void Start () {
        bool value = false;
        gameObject.SetActive(_showWhenValueIs == value);
    }
}
