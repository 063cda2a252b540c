/*
 * Loads a string-to-string catalogue by asking GetMethod for a method by name and invoking it on
 * WinSettings.InstanceClass through reflection. Arguments are filled by matching the target's
 * parameter names, so a target's parameter names must equal the case labels exactly. Any failure
 * is logged and gives null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using HTKKDanhmuc;
using System.Windows.Forms;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        public static Dictionary<string, string> GetCatalogue(string pathFile, string funName)
        {
            Dictionary<string, string> lstMasterRow = new Dictionary<string, string>();
            try
            {
                // When HTKKFormater.isNullString reports the path empty, HTKKConfig.INTERFACE_INI
                // is used instead.
                if (HTKKFormater.isNullString(pathFile))
                    pathFile = HTKKConfig.INTERFACE_INI;

                MethodInfo method_GetPrice = GetMethod(funName);
                if (method_GetPrice != null)
                {
                    ParameterInfo[] prameters = method_GetPrice.GetParameters();
                    object[] objData = new object[prameters.Length];
                    for (int i = 0; i < prameters.Length; i++)
                    {
                        // A parameter with any other name keeps its default null entry in objData,
                        // so the target receives null there.
                        switch (prameters[i].Name)
                        {
                            case "pathFile":
                                objData[i] = pathFile;
                                break;
                            case "PeriodInfo":
                                objData[i] = WinSettings.TTPeriodInfo;
                                break;
                        }

                    }
                    // Exceptions thrown inside the target arrive wrapped in
                    // TargetInvocationException. A return value of another type makes the cast
                    // throw. Both cases end in the catch.
                    lstMasterRow = (Dictionary<string, string>)method_GetPrice.Invoke(WinSettings.InstanceClass, objData);
                    return lstMasterRow;
                }
                // No method found gives null rather than the empty dictionary, so callers must
                // check for null.
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static Dictionary<string,string> GetCatalogueNew(List<PathDm> pathData, string funName)
        {
            Dictionary<string, string> lstMasterRow = new Dictionary<string, string>();
            try
            {
                // The name gets "New" appended, so "GetX" looks up "GetXNew".
                MethodInfo method_GetPrice = GetMethod(funName+"New");
                if (method_GetPrice != null)
                {
                    ParameterInfo[] prameters = method_GetPrice.GetParameters();
                    object[] objData = new object[prameters.Length];
                    for (int i = 0; i < prameters.Length; i++)
                    {
                        switch (prameters[i].Name)
                        {
                            // Here the list is matched to a parameter named "pathDms", not
                            // "pathFile".
                            case "pathDms":
                                objData[i] = pathData;
                                break;
                            case "PeriodInfo":
                                objData[i] = WinSettings.TTPeriodInfo;
                                break;
                        }
                    }
                    lstMasterRow = (Dictionary<string, string>)method_GetPrice.Invoke(WinSettings.InstanceClass, objData);
                    return lstMasterRow;
                }
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
