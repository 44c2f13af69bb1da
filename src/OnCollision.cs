/*
 * CollisionItem filters a collision by collider tag, impact magnitude range and direction dot
 * range. On a match it raises its enter event with the magnitude mapped into 0..1 across that
 * range. OnCollision holds a list of these items and derives an impact magnitude from a contact,
 * scaled by how well the relative velocity lines up with the impulse.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[System.Serializable]
public class CollisionItem
{
  public string colliderTag;

  public MinMaxFloat dot = new MinMaxFloat(-1,1);

  public bool invokeIfLessThanMin = false;
  public bool invokeIfGreaterThanMax = false;
  public MinMaxFloat magnitude;

  public FloatEvent sigCollisionEnter;
  public FloatEvent sigCollisionStay;
  public FloatEvent sigCollisionExit;

  public void OnCollisionEnter( string colliderTag, float magnitude, float dot )
  {
    //This collision item
    if (this.colliderTag.Length > 0 && colliderTag != this.colliderTag) {
      return;
    }

    //Check for condition matches
    bool isTriggered = invokeIfLessThanMin || magnitude >= this.magnitude.min;
    isTriggered &= invokeIfGreaterThanMax || magnitude <= this.magnitude.max;

    isTriggered &= dot >= this.dot.min && dot <= this.dot.max;

    if (isTriggered) {
      // With min 2 and max 10, a magnitude of 6 gives 0.5; values outside the range clamp to 0 or
      // 1.
      float p = Mathf.Clamp01((magnitude - this.magnitude.min) / (this.magnitude.max - this.magnitude.min));
      sigCollisionEnter.Invoke(p);
    }
  }
}

public class OnCollision : MonoBehaviour
{
  public List<CollisionItem> items;

  private void OnCollisionEnter(Collision collision)
  {
    float magnitude = collision.relativeVelocity.magnitude;
    Vector3 dir = collision.relativeVelocity.normalized;

    float dot = Vector3.Dot(dir, collision.impulse.normalized);
    // Clamp01 makes an impulse that points against the relative velocity give zero magnitude.
    magnitude *= Mathf.Clamp01(dot);
  }

  private void OnCollisionStay(Collision collision)
  {

  }

  private void OnCollisionExit(Collision collision)
  {

  }
}
