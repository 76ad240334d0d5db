/*
 * Turns controller state and player input into rigidbody motion once per physics step. Forward and
 * vertical speeds move toward input targets at the configured rates, forced descent overrides
 * vertical input until landing, and an altitude ceiling caps climbing. The speeds are written
 * straight into velocity, and bank and pitch from turning and acceleration are blended into the
 * rotation.
 */
using FlyingShips.Components;
using FlyingShips.Config;
using UnityEngine;

namespace FlyingShips.Flight;

public static class FlightPhysics
{
    public static void Apply(Ship ship, Rigidbody body, FlightController flight,
        FlightInput input, ZNetView znv)
    {
        float dt = Time.fixedDeltaTime;

        float verticalInput = input.Vertical;
        float moveInput = input.Move;
        float turnInput = input.Turn;
        float hAbove = input.HeightAboveGround;

        // Forced descent steers toward -EmergencyDescentSpeed, slows forward speed to zero and
        // keeps 60% of the turn input.
        if (flight.ForcedDescent)
        {
            verticalInput = -1f;
            turnInput *= 0.6f;

            // Below 3 m above ground the ship lands: gravity returns and all motion state is
            // zeroed. ForcedDescent is cleared before SetFlightState so that false is written to
            // the network object. Returning here leaves the body's velocity unchanged for this
            // step.
            if (hAbove < 3f)
            {
                body.useGravity = true;
                flight.ForcedDescent = false;
                flight.CurrentForwardSpeed = 0f;
                flight.CurrentVerticalSpeed = 0f;
                flight.LastForwardSpeed = 0f;
                flight.CurrentBank = 0f;
                flight.CurrentPitch = 0f;
                FlightZdo.SetFlightState(znv, flight, false, 0f, false);
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                    "$fs_emergency_landed");
                return;
            }

            flight.CurrentVerticalSpeed = Mathf.MoveTowards(
                flight.CurrentVerticalSpeed,
                -FlightConfig.EmergencyDescentSpeed.Value,
                FlightConfig.AccelVertical.Value * dt);
            flight.CurrentForwardSpeed = Mathf.MoveTowards(
                flight.CurrentForwardSpeed, 0f,
                FlightConfig.DecelForward.Value * dt);
        }

        float targetFwd = moveInput * FlightConfig.ForwardSpeed.Value * flight.CoreSpeedMultiplier;
        // Below 0.01 m/s the target counts as zero, and the DecelForward rate applies instead of
        // AccelForward. Skipped during forced descent, which has already slowed the ship above.
        if (!flight.ForcedDescent && Mathf.Abs(targetFwd) > 0.01f)
        {
            flight.CurrentForwardSpeed = Mathf.MoveTowards(
                flight.CurrentForwardSpeed, targetFwd,
                FlightConfig.AccelForward.Value * dt);
        }
        else if (!flight.ForcedDescent)
        {
            flight.CurrentForwardSpeed = Mathf.MoveTowards(
                flight.CurrentForwardSpeed, 0f,
                FlightConfig.DecelForward.Value * dt);
        }

        if (!flight.ForcedDescent)
        {
            if (verticalInput != 0f)
            {
                var targetVert = verticalInput * FlightConfig.VerticalSpeed.Value;
                flight.CurrentVerticalSpeed = Mathf.MoveTowards(
                    flight.CurrentVerticalSpeed, targetVert,
                    FlightConfig.AccelVertical.Value * dt);
            }
            else
            {
                flight.CurrentVerticalSpeed = Mathf.MoveTowards(
                    flight.CurrentVerticalSpeed, 0f,
                    FlightConfig.DecelVertical.Value * dt);
            }
        }

        float shipY = ship.transform.position.y;
        float gy = input.GroundHeight;
        float altitude = shipY - gy;
        float maxH = FlightConfig.MaxFlightHeight.Value + flight.CoreHeightBonus;

        // Above the ceiling, vertical speed is capped at twice the overshoot downward, so 4 m over
        // allows at most -8 m/s. Exactly at the ceiling the cap is 0, so the ship cannot climb.
        if (altitude >= maxH)
        {
            float over = altitude - maxH;
            flight.CurrentVerticalSpeed = Mathf.Min(flight.CurrentVerticalSpeed, -over * 2f);
        }

        // kierunek po osi Z statku
        var forward = ship.transform.forward;
        forward.y = 0f;
        // A ship pointing almost straight up or down has no usable horizontal heading, so world
        // forward is used instead of normalizing a near-zero vector.
        if (forward.sqrMagnitude < 1e-3f) forward = Vector3.forward;
        forward.Normalize();

        var v = body.linearVelocity;
        var horizontal = forward * flight.CurrentForwardSpeed;
        v.x = horizontal.x;
        v.z = horizontal.z;
        v.y = flight.CurrentVerticalSpeed;
        body.linearVelocity = v;

        var av = body.angularVelocity;
        float targetYawRate = turnInput * FlightConfig.TurnSpeed.Value;
        // With TurnSpeed 1.5, the yaw rate changes by at most 6 rad/s per second and reaches full
        // rate in 0.25 s. Roll and pitch spin is cut to a tenth each step.
        av.y = Mathf.MoveTowards(av.y, targetYawRate, FlightConfig.TurnSpeed.Value * 4f * dt);
        av.x *= 0.1f;
        av.z *= 0.1f;
        body.angularVelocity = av;

        float bankTarget = -turnInput * FlightConfig.MaxBank.Value;

        // Speeding up at 8 m/s² with PitchFromAccel 0.6 gives a pitch target of -4.8°; the clamp
        // keeps the target within ±10°.
        float accel = (flight.CurrentForwardSpeed - flight.LastForwardSpeed) / Mathf.Max(dt, 0.0001f);
        flight.LastForwardSpeed = flight.CurrentForwardSpeed;
        float pitchTarget = -accel * FlightConfig.PitchFromAccel.Value;
        pitchTarget = Mathf.Clamp(pitchTarget, -10f, 10f);

        flight.CurrentBank = Mathf.Lerp(flight.CurrentBank, bankTarget, dt * 3f);
        flight.CurrentPitch = Mathf.Lerp(flight.CurrentPitch, pitchTarget, dt * 3f);

        var euler = ship.transform.eulerAngles;
        var targetRot = Quaternion.Euler(flight.CurrentPitch, euler.y, flight.CurrentBank);
        // Yaw is kept from the current rotation; only pitch and bank change. With fixedDeltaTime
        // 0.02 and LevelStabilization 2, each step moves 4% of the way to the target.
        ship.transform.rotation = Quaternion.Slerp(ship.transform.rotation, targetRot,
            dt * FlightConfig.LevelStabilization.Value);
    }
}
