/*
 * Runs a flying ship's logic after the patched Ship update method. Prepare chooses that method,
 * and Postfix runs after every call to it. Each call refreshes the core tier and the local
 * player's status effects. Peers that don't steer the ship then copy flight state from the ZDO and
 * stop. For the steering peer, it reads keys, handles takeoff, soft and water landings, burns fuel
 * on a timer and hands the input to FlightPhysics.Apply, while FlightController keeps the state
 * between ticks.
 */
using System.Reflection;
using FlyingShips.Components;
using FlyingShips.Config;
using FlyingShips.Flight;
using HarmonyLib;
using UnityEngine;

namespace FlyingShips.Patches
{
    [HarmonyPatch]
    public static class ShipFlightPatch
    {
        /// <summary>
        /// Reflection handle for Character's private status-effect manager. It is read from the
        /// local player to add and remove the flight effects.
        /// </summary>
        private static readonly FieldInfo SemanField =
            AccessTools.Field(typeof(Character), "m_seman");
        private static MethodBase _targetMethod;

        /// <summary>
        /// Harmony calls this before patching. The first of CustomFixedUpdate, FixedUpdate and
        /// Update found on Ship becomes the target. If none exists, it returns false, which skips
        /// the patch with a warning.
        /// </summary>
        private static bool Prepare()
        {
            _targetMethod = AccessTools.Method(typeof(Ship), "CustomFixedUpdate")
                ?? AccessTools.Method(typeof(Ship), "FixedUpdate")
                ?? AccessTools.Method(typeof(Ship), "Update");
            if (_targetMethod == null)
            {
                Jotunn.Logger.LogWarning("FlyingShips: nie znaleziono metody Ship do patchowania.");
                return false;
            }
            return true;
        }

        private static MethodBase TargetMethod() => _targetMethod;

        private static bool _childrenLogged = false;

        private static void Postfix(Ship __instance)
        {
            if (__instance == null) return;
            FlightController controller = __instance.GetComponent<FlightController>();
            if (controller == null) return;
            Inventory shipInv = FlightFuel.GetShipInventory(__instance);
            FlightCoreTier newTier = FlightCore.GetTier(shipInv);
            // The multipliers are copied and the activation message shown only when the tier
            // changes, not on every tick. Dropping to None resets the multipliers to neutral
            // values and shows no message.
            if (newTier != controller.CoreTier)
            {
                controller.CoreTier = newTier;
                controller.CoreSpeedMultiplier = FlightCore.GetSpeedMultiplier(newTier);
                controller.CoreHeightBonus = FlightCore.GetHeightBonus(newTier);
                controller.CoreFuelMultiplier = FlightCore.GetFuelMultiplier(newTier);
                if (newTier != FlightCoreTier.None && MessageHud.instance != null)
                {
                    string coreMsg = newTier switch
                    {
                        FlightCoreTier.TierI => "Rdzeń Lotu I aktywny",
                        FlightCoreTier.TierII => "Rdzeń Lotu II aktywny",
                        FlightCoreTier.TierIII => "Rdzeń Lotu III aktywny",
                        _ => null
                    };
                    if (coreMsg != null)
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, coreMsg);
                }
            }

            ZNetView znv = __instance.GetComponent<ZNetView>();
            // A ship whose ZNetView is invalid or has no ZDO stops here. A ship with no ZNetView
            // at all goes on with znv null.
            if (znv != null && (!znv.IsValid() || znv.GetZDO() == null)) return;

            FlightEffects fx = __instance.GetComponent<FlightEffects>();
            // FlightEffects is attached on first use, so the burst, spark and trail calls below
            // always have a target.
            if (fx == null)
            {
                fx = __instance.gameObject.AddComponent<FlightEffects>();
            }

            Player localPlayer = Player.m_localPlayer;

            if (localPlayer != null && FlightStatusEffect.Effect != null)
            {
                SEMan sem = SemanField?.GetValue(localPlayer) as SEMan;
                if (sem != null)
                {
                    // AddStatusEffect with resetTime runs on every flying tick to keep the effect
                    // up. The fuel shown is the sum of the counts in the ship's and the local
                    // player's inventories.
                    if (controller.IsFlying)
                    {
                        FlightStatusEffect.UpdateName(FlightFuel.CountFuel(shipInv) + FlightFuel.CountFuel(localPlayer.GetInventory()));
                        sem.AddStatusEffect(FlightStatusEffect.Effect.StatusEffect.NameHash(), resetTime: true, itemLevel: 1, skillLevel: 1f, eventID: -1);
                        // The core effect is kept only while a tier is set, and a flight without a
                        // core removes it.
                        if (FlightCoreStatusEffect.Effect != null && controller.CoreTier != FlightCoreTier.None)
                        {
                            FlightCoreStatusEffect.UpdateForTier(controller.CoreTier);
                            sem.AddStatusEffect(FlightCoreStatusEffect.Effect.StatusEffect.NameHash(), resetTime: true, itemLevel: 1, skillLevel: 1f, eventID: -1);
                        }
                        else if (FlightCoreStatusEffect.Effect != null)
                        {
                            sem.RemoveStatusEffect(FlightCoreStatusEffect.Effect.StatusEffect.NameHash());
                        }
                    }
                    else
                    {
                        sem.RemoveStatusEffect(FlightStatusEffect.Effect.StatusEffect.NameHash());
                        if (FlightCoreStatusEffect.Effect != null)
                            sem.RemoveStatusEffect(FlightCoreStatusEffect.Effect.StatusEffect.NameHash());
                    }
                }
            }

            // Only the peer whose player steers this ship runs input and physics. Every other peer
            // copies flight state from the ZDO and returns here.
            bool localPlayerControlsThisShip = localPlayer != null && localPlayer.GetControlledShip() == __instance;

            if (!localPlayerControlsThisShip)
            {
                FlightZdo.SyncFlightFromZdo(znv, controller);
                return;
            }

            ShipBob shipBob = __instance.GetComponent<ShipBob>();
            // Bobbing is set up once per ship. The visual root is the first child found by one of
            // these hull names, or else the first child holding any Renderer. If neither exists,
            // visualRoot stays null and bobbing is left off.
            if (shipBob == null)
            {
                shipBob = __instance.gameObject.AddComponent<ShipBob>();
                Transform visualRoot = null;
                string[] hullNames = { "ship", "Ship", "karve", "Karve", "raft", "Raft", "VikingShip", "viking_ship", "hull", "Hull" };
                foreach (string name in hullNames)
                {
                    Transform found = __instance.transform.Find(name);
                    if (found != null) { visualRoot = found; break; }
                }
                if (visualRoot == null)
                {
                    foreach (Transform child in __instance.transform)
                    {
                        if (child.GetComponentInChildren<Renderer>() != null)
                        {
                            visualRoot = child;
                            break;
                        }
                    }
                }
                if (visualRoot == __instance.transform)
                    visualRoot = null;
                shipBob.visualRoot = visualRoot;
                if (visualRoot == null)
                {
                    Jotunn.Logger.LogWarning("FlyingShips: nie znaleziono wizualnego roota statku, bujanie wylaczone.");
                }
            }

            Rigidbody rb = __instance.GetComponent<Rigidbody>() ?? __instance.GetComponentInChildren<Rigidbody>();
            if (rb == null) return;

            // HasShownControls limits the controls hint to the first tick this controller is
            // steered.
            if (!controller.HasShownControls && MessageHud.instance != null)
            {
                controller.HasShownControls = true;
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "$fs_controls", 0, null);
            }

            // The steering peer claims ownership of the ship's ZDO before writing flight state. A
            // failed claim is only logged at debug level, and the tick carries on.
            if (znv != null && znv.IsValid() && znv.GetZDO() != null && !znv.IsOwner())
            {
                try
                {
                    znv.ClaimOwnership();
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogDebug($"FlyingShips: ClaimOwnership pominięte: {ex.Message}");
                }
            }

            bool keyAscend = Input.GetKey(KeyCode.PageUp)
                || (ZInput.instance != null && ZInput.GetButton(FlyingShipsMod.AscendButton));
            // True only on the first tick the ascend key is held, because AscendWasDown is
            // refreshed on every steered tick. Holding the key for ten ticks gives one true, then
            // false until the key is released and pressed again.
            bool keyAscendDown = keyAscend && !controller.AscendWasDown;
            controller.AscendWasDown = keyAscend;
            bool keyDescend = Input.GetKey(KeyCode.PageDown)
                || (ZInput.instance != null && ZInput.GetButton(FlyingShipsMod.DescendButton));
            bool keyForward = Input.GetKey(KeyCode.W)
                || (ZInput.instance != null && ZInput.GetButton("Forward"));
            bool keyBack = Input.GetKey(KeyCode.S)
                || (ZInput.instance != null && ZInput.GetButton("Backward"));
            bool keyLeft = Input.GetKey(KeyCode.A)
                || (ZInput.instance != null && ZInput.GetButton("Left"));
            bool keyRight = Input.GetKey(KeyCode.D)
                || (ZInput.instance != null && ZInput.GetButton("Right"));

            // Each axis is -1, 0 or 1. Pressing both keys of a pair cancels to 0.
            float vertical = 0f;
            if (keyAscend) vertical += 1f;
            if (keyDescend) vertical -= 1f;
            float move = 0f;
            if (keyForward) move += 1f;
            if (keyBack) move -= 1f;
            float turn = 0f;
            if (keyLeft) turn -= 1f;
            if (keyRight) turn += 1f;

            // Without ZoneSystem, the ground is taken as 1000 below the ship. The height then
            // reads 1000, so the low-altitude checks below stay false.
            float groundHeight = __instance.transform.position.y - 1000f;
            if (ZoneSystem.instance != null)
            {
                groundHeight = ZoneSystem.instance.GetGroundHeight(__instance.transform.position);
            }
            float heightAboveGround = __instance.transform.position.y - groundHeight;

            // The check is only against terrain height: less than 0.5 above the ground height
            // counts as in water.
            bool isInWater = heightAboveGround < 0.5f;

            // While not flying, the tick returns unless ascend was just pressed, no forced descent
            // is set and fuel exists. A grounded ship therefore gets no physics, trail or
            // ControlGui update from this patch.
            if (!controller.IsFlying)
            {
                rb.useGravity = true;
                FlightZdo.SetFlightState(znv, controller, false, 0f, false);
                if (keyAscendDown && !controller.ForcedDescent)
                {
                    if (!FlightFuel.HasFuel(__instance, localPlayer))
                    {
                        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_no_fuel", 0, null);
                        return;
                    }

                    fx.PlayStartBurst();
                    controller.IsFlying = true;
                    controller.FuelTimer = 0f;
                    FuelTier initialTier = FlightFuel.GetNextConsumableTier(__instance, localPlayer);
                    // Falls back to the normal fuel's interval when no consumable tier is found.
                    controller.FuelDuration = initialTier != FuelTier.None ? FuelTiers.GetDuration(initialTier) : FuelTiers.NormalDuration;
                    FlightZdo.SetFlightState(znv, controller, true, 0f, true);
                    // Motion state is zeroed so a new flight starts from rest instead of from
                    // values left by the previous flight.
                    controller.CurrentForwardSpeed = 0f;
                    controller.CurrentVerticalSpeed = 0f;
                    controller.LastForwardSpeed = 0f;
                    controller.CurrentBank = 0f;
                    controller.CurrentPitch = 0f;
                    controller.ForcedDescent = false;
                    controller.HasWarnedLowFuel = false;
                    MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_flight_on", 0, null);

                    // Fuel can also come from the player's inventory, so takeoff warns only when
                    // the ship holds none. A second message covers the case where the player has
                    // none either.
                    Inventory shipInvForCheck = FlightFuel.GetShipInventory(__instance);
                    bool shipHasFuel = FlightFuel.InventoryHasFlightFuel(shipInvForCheck);
                    bool playerHasFuel = localPlayer.GetInventory() != null && FlightFuel.InventoryHasFlightFuel(localPlayer.GetInventory());

                    if (!shipHasFuel)
                    {
                        if (playerHasFuel)
                            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_fuel_only_inventory", 0, null);
                        else
                            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_no_backup_fuel", 0, null);
                    }
                }
                else
                {
                    return;
                }
            }

            if (controller.IsFlying && keyDescend && heightAboveGround < 5f)
            {
                // Soft landing below 5 above ground while descending: a sink faster than 1 per
                // second is eased toward -1 by 6 per second. With a 0.02 s step, -10 becomes
                // -9.88. vertical is then set to the matching fraction of VerticalSpeed, so
                // FlightPhysics receives the same sink rate as its input.
                float minSinkForLanding = -1f;
                if (controller.CurrentVerticalSpeed < minSinkForLanding)
                {
                    controller.CurrentVerticalSpeed = Mathf.MoveTowards(
                        controller.CurrentVerticalSpeed, minSinkForLanding,
                        6f * Time.fixedDeltaTime);
                    Vector3 velMin = rb.linearVelocity;
                    velMin.y = controller.CurrentVerticalSpeed;
                    rb.linearVelocity = velMin;
                    vertical = controller.CurrentVerticalSpeed / FlightConfig.VerticalSpeed.Value;
                }
            }

            // Descending at less than 0.5 above ground ends the flight. Gravity returns, velocity
            // and motion state are cleared, and the off state is written through FlightZdo. This
            // tick skips fuel and physics.
            if (controller.IsFlying && keyDescend && isInWater)
            {
                rb.useGravity = true;
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                controller.CurrentForwardSpeed = 0f;
                controller.CurrentVerticalSpeed = 0f;
                controller.LastForwardSpeed = 0f;
                controller.CurrentBank = 0f;
                controller.CurrentPitch = 0f;

                FlightZdo.SetFlightState(znv, controller, false, 0f, false);
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_flight_off", 0, null);
            }
            else
            {
                if (controller.IsFlying)
                {
                    // FuelTimer counts seconds flown since the last burn. A FuelDuration or
                    // FuelEfficiency of zero or less falls back to the normal duration and to 1.
                    controller.FuelTimer += Time.fixedDeltaTime;
                    float effectiveDuration = controller.FuelDuration > 0 ? controller.FuelDuration : FuelTiers.NormalDuration;
                    float efficiency = controller.FuelEfficiency > 0 ? controller.FuelEfficiency : 1f;
                    // Seconds per burned item = base duration × efficiency / core multiplier /
                    // FuelPerMinute, with FuelPerMinute floored at 0, where nothing burns. Example:
                    // 60 × 1 / 0.65 / 1 ≈ 92 s with TierIII; FuelPerMinute 2 halves it.
                    float duration = (effectiveDuration * efficiency / controller.CoreFuelMultiplier) / Mathf.Max(0f, FlightConfig.FuelPerMinute.Value);
                    if (controller.FuelTimer >= duration)
                    {
                        Jotunn.Logger.LogInfo(
                            $"[FUEL-TIMING] Spalono esencję po {duration:F1} s. " +
                            $"Tier={controller.FuelDuration}, Efficiency={controller.FuelEfficiency}, " +
                            $"FuelPerMinute={FlightConfig.FuelPerMinute.Value}");
                        fx.PlayFuelSpark();
                        // The timer restarts at 0, locally and in the ZDO, before the burn is
                        // tried, even when nothing is left to burn.
                        controller.FuelTimer = 0f;
                        FlightZdo.SetFuelTimer(znv, controller, 0f);
                        var result = FlightFuel.ConsumeFuelTiered(__instance, localPlayer);
                        // ok tells whether an item was burned and tierUsed its tier. If that was
                        // the last fuel anywhere, forced descent starts and the engine turns off.
                        if (result.ok)
                        {
                            Inventory shipInvAfter = FlightFuel.GetShipInventory(__instance);
                            bool hasMoreFuel = FlightFuel.InventoryHasFlightFuel(shipInvAfter)
                                || (localPlayer.GetInventory() != null && FlightFuel.InventoryHasFlightFuel(localPlayer.GetInventory()));
                            if (!hasMoreFuel)
                            {
                                controller.HasWarnedLowFuel = true;
                                controller.ForcedDescent = true;
                                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_last_fuel", 0, null);
                                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_fuel_out", 0, null);
                                FlightZdo.SetEngineOn(znv, controller, false);
                            }
                            else
                            {
                                // The tier just burned sets the length of the next interval. A
                                // tier missing from the switch gets the normal burn message.
                                controller.FuelDuration = FuelTiers.GetDuration(result.tierUsed);
                                string burnedKey;
                                switch (result.tierUsed)
                                {
                                    case FuelTier.Weak: burnedKey = "$fs_fuel_burned_weak"; break;
                                    case FuelTier.Normal: burnedKey = "$fs_fuel_burned"; break;
                                    case FuelTier.Pure: burnedKey = "$fs_fuel_burned_pure"; break;
                                    default: burnedKey = "$fs_fuel_burned"; break;
                                }
                                MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, burnedKey, 0, null);
                                FlightZdo.SetEngineOn(znv, controller, true);
                            }
                        }
                        else
                        {
                            // When nothing was burned, forced descent and engine-off run only
                            // once, and later failed burns change nothing.
                            if (!controller.ForcedDescent)
                            {
                                controller.ForcedDescent = true;
                                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "$fs_fuel_out", 0, null);
                                FlightZdo.SetEngineOn(znv, controller, false);
                            }
                        }
                    }
                }

                // Written on every tick that reaches here, so the ZDO carries the running timer
                // and not only the resets.
                FlightZdo.SetFuelTimer(znv, controller, controller.FuelTimer);

                // Gravity is off and the body is non-kinematic, so the rigidbody keeps simulating
                // without being pulled down while FlightPhysics.Apply sets its motion.
                rb.useGravity = false;
                rb.isKinematic = false;

                FlightInput input = new FlightInput
                {
                    Vertical = vertical,
                    Move = move,
                    Turn = turn,
                    GroundHeight = groundHeight,
                    HeightAboveGround = heightAboveGround
                };

                FlightPhysics.Apply(__instance, rb, controller, input, znv);

                if (shipBob != null)
                {
                    // The hull bobs only while flying with no input, and the amplitude grows with
                    // height: 0.08 at 20 or below and 0.25 at 100 or above. At 60, InverseLerp
                    // gives 0.5, so the amplitude is 0.165. A missing ZoneSystem counts as ground
                    // 0 here, unlike the fallback used earlier.
                    bool noInput = Mathf.Abs(move) < 0.01f && Mathf.Abs(turn) < 0.01f && Mathf.Abs(vertical) < 0.01f;
                    shipBob.shouldBob = controller.IsFlying && noInput;
                    float heightForAmp = __instance.transform.position.y -
                        (ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(__instance.transform.position) : 0f);
                    shipBob.ampPos = Mathf.Lerp(0.08f, 0.25f, Mathf.InverseLerp(20f, 100f, heightForAmp));
                }

                // Keeps the rigidbody awake, so a hovering ship with very small velocity is still
                // simulated.
                rb.WakeUp();
            }

            // Runs on the water-landing tick too, since later ticks on the water return before
            // reaching here.
            Transform controlGui = __instance.transform.Find("ControlGui");
            if (controlGui != null)
            {
                controlGui.gameObject.SetActive(!controller.IsFlying);
            }

            // Trail strength is forward speed as a fraction of ForwardSpeed, clamped to 0..1.
            // Reverse counts by its size, so a speed of 6 against 12 gives 0.5 in either
            // direction.
            float speedPct = Mathf.Clamp01(Mathf.Abs(controller.CurrentForwardSpeed) / FlightConfig.ForwardSpeed.Value);
            fx.SetTrailActive(controller.IsFlying, speedPct);
        }
    }
}
