using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// The check of the declaration. The tabs of the sheets start white, the values of the
        /// sheets are brought into the sheet infos (UpdateObjectValue: dates put in shape and
        /// marked when wrong, CoDuLieu, which export and print read), then the form's own rules
        /// run (isValidDuLieuTK). The rules mark each error pink and each warning yellow, with
        /// its message as the cell's note, and colour the tab of its sheet the same. Returns the
        /// worst level found (ValidateBase.LEVEL_SUCCESS, LEVEL_WARNING, LEVEL_ERROR); with
        /// showMessage the user is told it (messages 0010, 0012, 0011).
        /// </summary>
        public static int WinDoWorkValidate(FpSpread winFpSpread, bool showMessage)
        {
            int level = ValidateBase.LEVEL_SUCCESS;
            try
            {
                // Sheet index -> level, filled by the date checks and read (and by some forms
                // filled) by the rules.
                Dictionary<int, int> levelWarning = new Dictionary<int, int>();
                // The rules turn a tab pink, but yellow only while it is white, and most leave
                // the tab of a sheet without errors as it is: so every check starts from white.
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                        winFpSpread.TabStrip[i].BackColor = Color.White;
                }
                UpdateObjectValue(winFpSpread, levelWarning);
                if (!isValidDuLieuTK(winFpSpread, levelWarning))
                    level = ValidateBase.LEVEL_ERROR;

                // Most rules return true whatever they find; what they found is in the tab
                // colours and the levels.
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] == null) continue;
                    int sheetLevel;
                    levelWarning.TryGetValue(i, out sheetLevel);
                    if (winFpSpread.TabStrip[i].BackColor == Color.Pink)
                        sheetLevel = ValidateBase.LEVEL_ERROR;
                    else if (winFpSpread.TabStrip[i].BackColor == Color.Yellow && sheetLevel < ValidateBase.LEVEL_WARNING)
                        sheetLevel = ValidateBase.LEVEL_WARNING;
                    if (sheetLevel > level) level = sheetLevel;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            if (showMessage)
            {
                frmMessage frmMessage;
                if (level == ValidateBase.LEVEL_ERROR)
                    frmMessage = new frmMessage("0011", "3", "3", "Thông báo");
                else if (level == ValidateBase.LEVEL_WARNING)
                    frmMessage = new frmMessage("0012", "3", "3", "Thông báo");
                else
                    frmMessage = new frmMessage("0010", "3", "1", "Thông báo");
                frmMessage.ShowDialog();
            }
            return level;
        }

        /// <summary>
        /// Runs the form's rules: its isValidDuLieuTK, which calls the form's Validate_&lt;sheet&gt;
        /// itself. A form with no isValidDuLieuTK is checked sheet by sheet through its
        /// Validate_&lt;sheet&gt;. False when the rules say the declaration is not valid; a
        /// missing or failing handler counts as valid (its marks, if any, still show).
        /// </summary>
        public static bool isValidDuLieuTK(FpSpread winFpSpread, Dictionary<int, int> levelWarning)
        {
            try
            {
                MethodInfo myMethodInfo = GetMethod("isValidDuLieuTK");
                if (myMethodInfo == null)
                {
                    for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                    {
                        if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                            Validate(winFpSpread, i, levelWarning);
                    }
                    return true;
                }

                // Some forms return nothing (void gives null): valid as far as the result goes.
                object result = myMethodInfo.Invoke(WinSettings.InstanceClass, RuleArgs(myMethodInfo, winFpSpread, 0, levelWarning));
                return result == null || ConvertHelpers.ConvertToBool(result);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return true;
            }
        }

        public static void Validate(FpSpread winFpSpread, int sheetIndex, Dictionary<int, int> levelWarning)
        {
            try
            {
                MethodInfo myMethodInfo = GetMethod("Validate_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;
                myMethodInfo.Invoke(WinSettings.InstanceClass, RuleArgs(myMethodInfo, winFpSpread, sheetIndex, levelWarning));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The arguments of a rule handler, by the names of its parameters; sView is the sheet
        /// sheetIndex.
        /// </summary>
        private static object[] RuleArgs(MethodInfo myMethodInfo, FpSpread winFpSpread, int sheetIndex, Dictionary<int, int> levelWarning)
        {
            ParameterInfo[] parameters = myMethodInfo.GetParameters();
            object[] args = new object[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].Name)
                {
                    case "winFpSpread":
                        args[i] = winFpSpread;
                        break;
                    case "sView":
                        args[i] = winFpSpread.Sheets[sheetIndex];
                        break;
                    case "ToKhaiInfo":
                        args[i] = WinSettings.ToKhaiInfo;
                        break;
                    case "TTinChung":
                        args[i] = WinSettings.TTinChung;
                        break;
                    case "PeriodInfo":
                        args[i] = WinSettings.TTPeriodInfo;
                        break;
                    case "HeaderInfo":
                        args[i] = WinSettings.HTKKHeaderInfo;
                        break;
                    case "levelWarning":
                        args[i] = levelWarning;
                        break;
                }
            }
            return args;
        }
    }
}
