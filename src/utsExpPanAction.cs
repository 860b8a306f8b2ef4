/*
 * Adapters the host calls with an HPANACTION handle, each forwarding to the action object held in
 * hact.action. When that field is null, each call does nothing, and the Int32 ones return a fixed
 * default instead: 1 for utsGetSelectObjectType, utsCanClose, utsCanSelectObject,
 * utsCanSelectThisObject and utsCanUnionGroupData, and 0 for all others. utsDeleteAction links
 * back to ExpTask by finding the tasks whose FAction is this action.
 */
using System;
using System.Drawing;

namespace IxroTor
{
    public static class utsExpPanAction
    {
        public static void utsSetup(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.Setup();
            }
        }

        /// <summary>
        /// Every task in ExpTask.ListMyTask whose FAction equals the handle's action has that
        /// action disposed and its FAction set to null; the task itself stays in the list, and
        /// nothing happens when the list is still null.
        /// </summary>
        public static void utsDeleteAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                if (ExpTask.ListMyTask != null)
                {
                    for (Int32 i = 0; i < ExpTask.ListMyTask.Count; i++)
                    {
                        if (ExpTask.ListMyTask[i].FAction != null)
                        {
                            if (ExpTask.ListMyTask[i].FAction == hact.action)
                            {
                                ExpTask.ListMyTask[i].FAction.Dispose();
                                ExpTask.ListMyTask[i].FAction = null;
                            }
                        }
                    }
                }
            }
        }

        public static Int32 utsGetSelectObjectType(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.GetSelectObjectType();
            }
            // With no action, the host gets 1 here.
            return 1;
        }

        public static void utsSetTaskAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.SetTaskAction();
            }
        }

        public static void utsClearTaskAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.ClearTaskAction();
            }
        }

        public static void utsCallHelp(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.CallHelp();
            }
        }

        public static Int32 utsCanClose(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanClose();
            }
            // Without an action, closing is answered with 1.
            return 1;
        }

        public static Int32 utsCanRestartByButton(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanRestartByButton();
            }
            return 0;
        }

        public static void utsCancelNotify(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.CancelNotify();
            }
        }

        public static Int32 utsCanSelectObject(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanSelectObject();
            }
            return 1;
        }

        public static Int32 utsCanSelectThisObject(HPANACTION hact, Int32 info)
        {
            if (hact.action != null)
            {
                return hact.action.CanSelectThisObject(info);
            }
            return 1;
        }

        public static Int32 utsCanUnionGroupData(HPANACTION hact, Int32 info)
        {
            if (hact.action != null)
            {
                return hact.action.CanUnionGroupData(info);
            }
            return 1;
        }

        public static Int32 utsCommit(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.Commit();
            }
            return 0;
        }

        public static Int32 utsSelectObject(HPANACTION hact, Int32 info)
        {
            if (hact.action != null)
            {
                return hact.action.SelectObject(info);
            }
            return 0;
        }

        public static Int32 utsRevert(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.Revert();
            }
            return 0;
        }

        public static Int32 utsKeyDown(HPANACTION hact, UInt32 key, UInt32 repeatCount, UInt32 flags)
        {
            if (hact.action != null)
            {
                return hact.action.KeyDown(key, repeatCount, flags);
            }
            return 0;
        }

        public static Int32 utsLeftDown(HPANACTION hact, UInt32 modKeys, ref Point point)
        {
            if (hact.action != null)
            {
                // The point arrives by reference from the host but is forwarded by value, so the
                // action cannot change the host's copy; only utsRightDown passes it on by
                // reference.
                return hact.action.LeftDown(modKeys, point);
            }
            return 0;
        }

        public static Int32 utsLeftUp(HPANACTION hact, UInt32 modKeys, ref Point point)
        {
            if (hact.action != null)
            {
                return hact.action.LeftUp(modKeys, point);
            }
            return 0;
        }

        public static Int32 utsMove(HPANACTION hact, UInt32 modKeys, ref Point point)
        {
            if (hact.action != null)
            {
                return hact.action.Move(modKeys, point);
            }
            return 0;
        }

        public static Int32 utsRightDown(HPANACTION hact, UInt32 modKeys, ref Point point)
        {
            if (hact.action != null)
            {
                // The reference is passed through, so any change the action makes to point reaches
                // the caller.
                return hact.action.RightDown(modKeys, ref point);
            }
            return 0;
        }

        public static Int32 utsRightUp(HPANACTION hact, UInt32 modKeys, ref Point point)
        {
            if (hact.action != null)
            {
                return hact.action.RightUp(modKeys, point);
            }
            return 0;
        }

        public static Int32 utsCallPopupMenu(HPANACTION hact, IntPtr ahmenu)
        {
            if (hact.action != null)
            {
                return hact.action.CallPopupMenu(ahmenu);
            }
            return 0;
        }

        public static Int32 utsPaint(HPANACTION hact, HDC dc, Int32 erase, ref RECT rect)
        {
            if (hact.action != null)
            {
                // The rectangle is passed by reference, so the action can change the caller's
                // RECT.
                return hact.action.Paint(dc, erase, ref rect);
            }
            return 0;
        }

        public static void utsResetMessage(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.ResetMessage();
            }
        }

        public static void utsIdleAction(HPANACTION hact, Int32 count)
        {
            if (hact.action != null)
            {
                // count is forwarded unchanged; without an action the call does nothing.
                hact.action.IdleAction(count);
            }
        }
    }

}
