/*
 * Helpers for detecting button gestures on Rewired joysticks. ControllerInfo stores element ids
 * for a controller's L/R and SL/SR button pairs and for a combine button. It reports an assignment
 * when both buttons of one pair go down together. CombinableController pairs a joystick with its
 * info and reports a combine when two joysticks press their combine buttons together. Static
 * events are declared for a selected joystick and for a combined pair.
 */
using Rewired;
using System;
using UnityEngine;

namespace TalviNix
{
    public class SwitchControllerListener : MonoBehaviour
    {
        public static event Action<Joystick> JoystickSelectedEvent;
        public static event Action<Joystick, Joystick> JoysticksCombinedEvent;

        #region private classes
        private class ControllerInfo
        {
            /// <summary>
            /// Seconds a button may already be held and still count as pressed together with the
            /// other one.
            /// </summary>
            const float buttonHoldTimeout = 0.05f;

            public Guid guid;
            /// <summary>
            /// An element id of -1 means the button is absent.
            /// </summary>
            public int eid_L = -1;
            public int eid_R = -1;
            public int eid_SL = -1;
            public int eid_SR = -1;
            public int eid_combine = -1;

            /// <summary>
            /// Combining needs a valid combine element id.
            /// </summary>
            public bool canBeCombined { get { return eid_combine >= 0; } }

            public bool GetAssign(Joystick joystick)
            {
                int eidA;
                int eidB;
                // The L/R pair takes precedence. SL/SR is tried only when L or R is missing, and
                // with neither pair complete there is no assignment.
                if (eid_L >= 0 && eid_R >= 0)
                {
                    eidA = eid_L;
                    eidB = eid_R;
                }
                else
                {
                    if (eid_SL >= 0 && eid_SR >= 0)
                    {
                        eidA = eid_SL;
                        eidB = eid_SR;
                    }
                    else
                    {
                        return false;
                    }
                }

                return AreBothButtonsJustPressed(joystick, eidA, joystick, eidB);
            }

            /// <summary>
            /// The check runs in both orders, so either button may be the one that went down this
            /// frame. For example, A pressed and B pressed 0.03 s later: on B's frame the reverse
            /// check sees B down and A held under 0.05 s, so it succeeds.
            /// </summary>
            public static bool AreBothButtonsJustPressed(Joystick joystickA, int eidA, Joystick joystickB, int eidB)
            {
                return AreBothButtonsJustPressedOneWay(joystickA, eidA, joystickB, eidB)
                    || AreBothButtonsJustPressedOneWay(joystickB, eidB, joystickA, eidA);
            }

            private static bool AreBothButtonsJustPressedOneWay(Joystick joystickA, int eidA, Joystick joystickB, int eidB)
            {
                if (joystickA.GetButtonDownById(eidA))
                {
                    if (joystickB.GetButtonDownById(eidB))
                    {
                        return true;
                    }
                    else if (joystickB.GetButtonById(eidB))
                    {
                        // The hold time of B decides the result. Under 0.05 s counts as
                        // simultaneous, while a longer hold is treated as an earlier, separate
                        // press.
                        if (joystickB.GetButtonTimePressedById(eidB) < buttonHoldTimeout)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private struct CombinableController
        {
            public bool used;
            public Joystick joystick;
            public ControllerInfo controllerInfo;

            public CombinableController(Joystick joystick, ControllerInfo controllerInfo)
            {
                used = false;
                this.joystick = joystick;
                this.controllerInfo = controllerInfo;
            }

            /// <summary>
            /// Both sides need a combine button. The press is then judged by the same
            /// near-simultaneous rule, across the two joysticks.
            /// </summary>
            public bool GetCombine(CombinableController other)
            {
                if (!controllerInfo.canBeCombined || !other.controllerInfo.canBeCombined)
                {
                    return false;
                }
                return ControllerInfo.AreBothButtonsJustPressed(joystick, controllerInfo.eid_combine, other.joystick, other.controllerInfo.eid_combine);
            }
        }
        #endregion

        public float controllerTimeout = 5.0f;
    }
}
