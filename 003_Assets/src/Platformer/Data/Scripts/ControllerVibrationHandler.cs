/*
 * Sends rumble to the first Rewired player's controller, either with explicit power, duration and
 * motor or from a named preset looked up in a serialized table. Both paths end in
 * VibrateController, which does nothing while vibrations are turned off in the game settings.
 */
using System;
using Rewired;
using UnityEngine;

public class ControllerVibrationHandler : MonoBehaviour
{
    public static ControllerVibrationHandler instance;

    public enum VibrationPresetEnum
    {
        Custom,
        Player_TakeHit, Player_Jump, Player_Dash, Player_Pull, Player_Absorb, Player_Deflect, Player_DashEchoHit,
        WeaponHit_Light, WeaponHit_Medium, WeaponHit_Heavy,
        Item_Pickup, Crush_Consumable
    }

    /// <summary>
    /// One table row: which motor to drive, at what strength and for how many seconds.
    /// </summary>
    [Serializable]
    private struct VibrationPreset
    {
        public VibrationPresetEnum preset;
        public int motor;
        public float power, duration;
        public VibrationPreset(VibrationPresetEnum preset, int motor, float power, float duration)
        {
            this.preset = preset; this.motor = motor; this.power = power; this.duration = duration;
        }
    }

    /// <summary>
    /// Inspector-saved values replace this initializer on existing components; the default rows
    /// leave out Custom, which then does nothing as a preset.
    /// </summary>
    [SerializeField] private VibrationPreset[] vibrationPresets = new VibrationPreset[]
    {
        new VibrationPreset(VibrationPresetEnum.Player_TakeHit, 0, 0.8f, 0.3f),
        new VibrationPreset(VibrationPresetEnum.Player_Jump, 1, 0.15f, 0.08f),
        new VibrationPreset(VibrationPresetEnum.Player_Dash, 1, 0.2f, 0.1f),
        new VibrationPreset(VibrationPresetEnum.Player_Pull, 1, 0.35f, 0.15f),
        new VibrationPreset(VibrationPresetEnum.Player_Absorb, 0, 0.6f, 0.25f),
        new VibrationPreset(VibrationPresetEnum.Player_Deflect, 0, 0.7f, 0.2f),
        new VibrationPreset(VibrationPresetEnum.Player_DashEchoHit, 1, 0.4f, 0.12f),
        new VibrationPreset(VibrationPresetEnum.WeaponHit_Light, 1, 0.25f, 0.1f),
        new VibrationPreset(VibrationPresetEnum.WeaponHit_Medium, 0, 0.45f, 0.15f),
        new VibrationPreset(VibrationPresetEnum.WeaponHit_Heavy, 0, 0.7f, 0.2f),
        new VibrationPreset(VibrationPresetEnum.Item_Pickup, 1, 0.2f, 0.1f),
        new VibrationPreset(VibrationPresetEnum.Crush_Consumable, 0, 0.5f, 0.3f),
    };

    private void Awake()
    {
        instance = this;
    }

    public void VibrateController(float power, float duration, int motor)
    {
        if (!GameSettings.controllerVibrations) return;
        // Always drives player 0 regardless of which controller is active.
        ReInput.players.GetPlayer(0).SetVibration(motor, power, duration);
    }

    public void VibrateControllerPreset(VibrationPresetEnum preset)
    {
        // Linear search; the first matching row wins, so later duplicates are ignored.
        foreach (VibrationPreset current in vibrationPresets)
        {
            if (current.preset == preset)
            {
                VibrateController(current.power, current.duration, current.motor);
                return;
            }
        }
    }
}
