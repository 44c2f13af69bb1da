/*
 * Shows vehicle health on a slider fed by VehicleDamage's health and zero-health events. At Start
 * it collects the slider's UIShapes, fades them out and pushes the current health once. Any health
 * below maximum makes them fully opaque and fades them over 2 seconds. Destruction flashes them
 * and fades them over 0.2 seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Scripts.Core.Tools.UIShapes;

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleHUD : MonoBehaviour
{
  public GradientSlider _boostSlider;
  public GradientSlider _missileSlider;
  public Slider damageSlider;

  public TypogenicText racePositionLabel;

  private VehiclePhysics _vehiclePhysics;

  private VehicleDamage _vehicleDamage;
  private List<UIShape> damageSliderShapes = new List<UIShape>();
  private float _damageDisplayDuration = 2f;
  private float _destroyedDisplayDuration = 0.2f;

  void Start() {
    InitProperties();

    if (_vehicleDamage != null) {
      _vehicleDamage.sigHealthChanged += OnHealthChanged;
      _vehicleDamage.sigZeroHealth += OnVehicleDestroyed;
    }

    if (damageSlider != null) {
      damageSlider.GetComponentsInChildren(damageSliderShapes);
      for (int i = 0; i < damageSliderShapes.Count; i++) {
        damageSliderShapes[i].FadeOut( 1 );
        damageSliderShapes[i].Alpha = 0;
      } 
    }

    // Initial sync so the slider matches health before any event fires; at full health the shapes
    // stay hidden.
    OnHealthChanged(_vehicleDamage.Health, _vehicleDamage.maxHealth);
  }

  private void InitProperties() {
    if( _vehiclePhysics == null ) {
      _vehiclePhysics = GetComponent<VehiclePhysics>();
    }
    if (_vehicleDamage == null) {
      _vehicleDamage = GetComponent<VehicleDamage>();
    }
  }

  private void OnVehicleDestroyed() {
    for (int i = 0; i < damageSliderShapes.Count; i++) {
      damageSliderShapes[i].Alpha = 1;
      damageSliderShapes[i].FadeOut( _destroyedDisplayDuration );
    }
  }

  private void OnHealthChanged( float health, float maxHealth ) {
    // For example, 4 of 10 health sets the slider to 0.4.
    float p = Mathf.Clamp01(health / maxHealth);

    damageSlider.value = p;

    Vector3 labelLocalPos = damageSlider.transform.localPosition;
    // Every update keeps the slider 0.4 units above the height of the vehicle's collision bounds.
    labelLocalPos.y = _vehiclePhysics.SetupInstance.Setup.collisionBounds.size.y + 0.4f;
    damageSlider.transform.localPosition = labelLocalPos;

    if (health < maxHealth) {
      for (int i = 0; i < damageSliderShapes.Count; i++) {
        damageSliderShapes[i].Alpha = 1;
        damageSliderShapes[i].FadeOut( _damageDisplayDuration );
      } 
    }
  }
}
