using UnityEngine;

/// <summary>
/// Has no behaviour; Start is empty.
/// </summary>
public class RaceSelectScreen : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }
}
