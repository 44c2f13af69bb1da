/*
 * Has empty Start and Update, so attaching it has no effect.
 */
using UnityEngine;

public class AddToWorldSpaceUI : MonoBehaviour {
    public AddToWorldSpaceUI() {
    }

    private void Start() {
    }

    private void Update() {
    }
}
