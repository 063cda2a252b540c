/*
 * Drives five sheets of a FarPoint spreadsheet form. It locks and unlocks input columns from
 * checkbox cells, fills reference and input columns with figures read from saved data files of
 * earlier periods, and marks cells whose input differs from the reference. It also flips the sign
 * of listed cells when a positive value is typed. AutoBindData_N prepares sheet N, ButtonClick_N
 * reacts to a click on one of its checkbox cells, Validate_N and isValidDuLieuTK recheck sheets
 * and colour the tab strip, and CellChange_N reacts to an edit. Loading goes through getSoKyTruoc
 * and checking through checkSoNamTruoc; both take a three-entry path list from getPathDataFileOld.
 * Tab colours carry a level: white for none, yellow for a warning, pink for an error.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.IO;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using FarPoint.Win.Spread.Model;

using System.Windows.Forms;
using FarPoint.Win;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{		
	/// <summary>
	/// Has no fields, so every call works only on the spreadsheet and info objects passed in. The
	/// sheet a method handles is fixed by its numeric suffix, from 0 to 4.
	/// HTKKFile.ColumnLettersToIndex is one-based here, so each Cells access subtracts one from it.
	/// </summary>
	public class SecuritiesFinancialReportB01
	{
	    /// <summary>
	    /// Prepares sheet 0. R12 is editable only while D_12 is ticked, D_20 is reset to false, and
	    /// column P rows 40 to 216 are locked to match that unticked box. When D_14 is ticked,
	    /// getSoKyTruoc runs with all three flags true, which fills column AC but leaves the input
	    /// column W untouched.
	    /// </summary>
	    public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {  
              SheetView sheetView = winFpSpread.Sheets[0];                  
              // ArrayCellId gives [column, row] as zero-based indexes, as the direct Cells[row,
              // col] write on D_20 below shows. GetValueCustom is handed both plus one.
              var cell_0 = GeneralFunctions.ArrayCellId("D_12");
			  // The result goes through Convert.ToBoolean, so it must be null, a bool, a number or
			  // a True/False string. Any other text throws, and the catch logs and rethrows it.
			  var item = GeneralFunctions.GetValueCustom(sheetView, cell_0[1] + 1, cell_0[0] + 1, "2");
			  // Row index 11 is sheet row 12. An unticked D_12 leaves R12 read-only, and a ticked
			  // one opens it.
			  sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(item);
			  // The reset pairs with the lock loop below, because ButtonClick_0 opens column P
			  // only while D_20 reads true.
			  winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
              // j runs over zero-based rows 39 to 215, which are sheet rows 40 to 216. Unlike in
              // the click handler, no row is exempt here.
              for (int j = 39; j < 216; j++)
              {
                    sheetView.Cells[j , HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
              }

			    var cell_1 = GeneralFunctions.ArrayCellId("D_14");
			    var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			    // Only a ticked D_14 loads anything. An unticked box calls nothing, so no input
			    // cell is zeroed on load.
			    if (Convert.ToBoolean(item1))
			    {
			    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);           
                }
			  
		   }
		   catch (Exception ex)
		   {
		     // Errors are logged under the method name and rethrown to the caller. The other
		     // public handlers below do the same.
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {   
			winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
			  SheetView sheetView = winFpSpread.Sheets[1];
              // Zero-based rows 24 to 91 are sheet rows 25 to 92.
              for (int j = 24; j < 92; j++)
              {
                sheetView.Cells[j , HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
              }

			   // D_10 is the box that ButtonClick_1, Validate_1 and CellChange_1 also read for
			   // this sheet.
			   var cell_1 = GeneralFunctions.ArrayCellId("D_10");
			   var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			   if (Convert.ToBoolean(item)){
			     getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true, true); 
			   }
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Prepares sheet 2. D_35 is reset, column P rows 41 to 117 are locked, and a ticked D_34 fills
/// column AC from the R values of the file at index 0 of the path list.
/// </summary>
public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {  
			winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
		    SheetView sheetView = winFpSpread.Sheets[2];
              // Zero-based rows 40 to 116 are sheet rows 41 to 117.
              for (int j = 40; j < 117; j++)
              {
                      sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
              }     
			
				var cell_1 = GeneralFunctions.ArrayCellId("D_34");
			    var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			    if (Convert.ToBoolean(item1)){
			    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true, true); 
			    }
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Prepares sheet 3 the same way as sheet 2: D_35 reset, column P rows 41 to 151 locked, and D_34
/// gating the load into AC.
/// </summary>
public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {  
			winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
		    SheetView sheetView = winFpSpread.Sheets[3];
              for (int j = 40; j < 151; j++)
              {
                           sheetView.Cells[j , HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
              }     
			
				var cell_1 = GeneralFunctions.ArrayCellId("D_34");
				var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
				if (Convert.ToBoolean(item1))
				{
				getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, true, true, true); 
				}
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Prepares sheet 4. C_34 is reset, column O rows 41 to 55 are locked, and a ticked C_32 fills the
/// reference columns AN, AO and AP. With isReadDataFile true, none of the input columns T, X and P
/// is written.
/// </summary>
public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {  
			winFpSpread.Sheets[4].Cells[GeneralFunctions.ArrayCellId("C_34")[1], GeneralFunctions.ArrayCellId("C_34")[0]].Value = false;
		    SheetView sheetView = winFpSpread.Sheets[4];
              // Zero-based rows 40 to 54 are sheet rows 41 to 55.
              for (int j = 40; j < 55; j++)
              {
                     sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
              }     
			
				var cell_1 = GeneralFunctions.ArrayCellId("C_32");
				var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
				if (Convert.ToBoolean(item1))
				{
				getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, true, true, true); 
				}
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Reacts to a click at the zero-based (idxRow, idxCol), which is compared against each checkbox id
/// from ArrayCellId. D_12 toggles R12, D_20 toggles column P, and D_14 reloads or zeroes the
/// prior-figure input column W. All three values are read before any position test, so exactly one
/// branch can match a click.
/// </summary>
public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
		{
		   try
		   {
			  SheetView sheetView = winFpSpread.Sheets[0];
              var cell_1 = GeneralFunctions.ArrayCellId("D_20");
              var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			  
			  var cell_0 = GeneralFunctions.ArrayCellId("D_12");
			  var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_0[1] + 1, cell_0[0] + 1, "2");
			  // On a click on D_12, unticking locks R12 and blanks the text of both R12 and AC12.
			  // Ticking only unlocks R12 and keeps what AC12 holds.
			  if (idxCol == cell_0[0] && idxRow == cell_0[1])
			  {
				  sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(item1);
				  if(!Convert.ToBoolean(item1)) sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
				  if(!Convert.ToBoolean(item1)) sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = "";
			  }
			  
			
			    // On a click on D_20, the lock of column P rows 40 to 216 follows the box, except
			    // for the rows listed below.
			    if (idxCol == cell_1[0] && idxRow == cell_1[1])
			    {
				for (int j = 39; j < 216; j++)
				{
				// Entries are one-based sheet rows, matched against j + 1. These rows keep the
				// lock they already have, which after AutoBindData_0 is locked.
				List<int> tmp = new List<int>{168,169,170,171,172,186};
				if(  tmp.Contains(j+1)){
				}
                else sheetView.Cells[j , HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(item);
				}
			  }
			  
                var cell_2 = GeneralFunctions.ArrayCellId("D_14");
				var item2 = GeneralFunctions.GetValueCustom(sheetView, cell_2[1] + 1, cell_2[0] + 1, "2");

				// On a click on D_14, getSoKyTruoc runs with isReadDataFile and callIsCheck false.
				// Ticked, W and AC are filled from column R of the file at index 2 when it exists.
				// Unticked, or with no file, W is set to 0 on rows keyed by column R, while AC
				// keeps its old value.
				if (idxCol == cell_2[0] && idxRow == cell_2[1])
				{
				getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(item2), false);				
				}

		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
		{
		   try
		   {           
			  SheetView sheetView = winFpSpread.Sheets[1];
              var cell_1 = GeneralFunctions.ArrayCellId("D_12");
              var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");			
              if (idxCol == cell_1[0] && idxRow == cell_1[1])
			  {
                  for (int j = 24; j < 92; j++)
                    {
						// One-based sheet rows 40, 57, 63 and 73 are matched against j + 1 and
						// keep their current lock.
						List<int> tmp = new List<int>{40,57,63,73};
				        if (tmp.Contains(j + 1))
                        {

                        }
                        else sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(item);
                    }
              }

              var cell_2 = GeneralFunctions.ArrayCellId("D_10");
              var item1 = GeneralFunctions.GetValueCustom(sheetView, cell_2[1] + 1, cell_2[0] + 1, "2");
              // Ticked, O and K come from J of the file at index 0, Q from L of the file at index
              // 1, L becomes that L plus the current J, and R and M come from L of index 0.
              // Unticked, K and M become 0 and L is set back to J.
              if (idxCol == cell_2[0] && idxRow == cell_2[1])
              {
                  getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(item1), false);
              }
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Sheet 2 click handler. D_35 toggles column P rows 41 to 117, and D_34 loads W and AC from column
/// R of the file at index 0, or zeroes W.
/// </summary>
public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
		{
		   try
		   {  
		     SheetView sheetView = winFpSpread.Sheets[2];
        	                  
			 var cell_1 = GeneralFunctions.ArrayCellId("D_35");
			 var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			
			 if (idxCol == cell_1[0] && idxRow == cell_1[1])
			 {
                
                  for (int j = 40; j < 117; j++)
                  {
                      // One-based sheet rows 54, 61 and 83 to 87 are exempt from the toggle.
                      List<int> tmp = new List<int> { 54, 61,83,84,85,86,87 };
                      if (tmp.Contains(j + 1))
                      {

                      }
                      else sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(item);

                  }
			 }
			 
				var cell_2 = GeneralFunctions.ArrayCellId("D_34");
				var item2 = GeneralFunctions.GetValueCustom(sheetView, cell_2[1] + 1, cell_2[0] + 1, "2");

			 if (idxCol == cell_2[0] && idxRow == cell_2[1])
			 {
				  getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(item2), false);
			 }
			 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Sheet 3 click handler. D_35 toggles column P rows 41 to 151, and D_34 loads or zeroes W as on
/// sheet 2.
/// </summary>
public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
		{
		   try
		   {  
		     SheetView sheetView = winFpSpread.Sheets[3];
        	                  
			 var cell_1 = GeneralFunctions.ArrayCellId("D_35");
			 var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			
			 if (idxCol == cell_1[0] && idxRow == cell_1[1])
			 {
                 for (int j = 40; j < 151; j++)
                 {
						    // One-based sheet rows 86, 93 and 115 to 119 are exempt from the
						    // toggle.
						    List<int> tmp = new List<int>{ 86, 93, 115, 116, 117, 118, 119 };
							if (tmp.Contains(j+1))
							{
							   
							}							
							else sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(item);
                }
			 }
			 
				var cell_2 = GeneralFunctions.ArrayCellId("D_34");
				var item2 = GeneralFunctions.GetValueCustom(sheetView, cell_2[1] + 1, cell_2[0] + 1, "2");

			 if (idxCol == cell_2[0] && idxRow == cell_2[1])
			 {
				  getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(item2), false);
			 }
			 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Handles a click on sheet 4. C_34 toggles column O rows 41 to 55 with no exclusions. C_32 reloads
/// or zeroes the prior-period figures.
/// </summary>
public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
		{
		   try
		   {  
		     SheetView sheetView = winFpSpread.Sheets[4];
        	                  
			 var cell_1 = GeneralFunctions.ArrayCellId("C_34");
			 var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			
			 if (idxCol == cell_1[0] && idxRow == cell_1[1])
			 {
                 // Zero-based rows 40 to 54, which are sheet rows 41 to 55 of column O.
                 for (int j = 40; j < 55; j++)
                 {
                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = !Convert.ToBoolean(item);
                }
			 }
			 
				var cell_2 = GeneralFunctions.ArrayCellId("C_32");
				var item2 = GeneralFunctions.GetValueCustom(sheetView, cell_2[1] + 1, cell_2[0] + 1, "2");

			 if (idxCol == cell_2[0] && idxRow == cell_2[1])
			 {
				  // Ticked, T and AN come from AB and X and AO from AF of the file at index 1, and
				  // P and AP come from AJ of the file at index 0. Unticked, T, X and P are set to
				  // 0.
				  getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, false, Convert.ToBoolean(item2), false);
			 }
			 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Runs the per-sheet checks for every sheet whose SheetInfos entry is set. It then applies a
/// caller-supplied level per tab index: 2 turns the tab pink, 1 turns only a white tab yellow, and
/// 0 turns it white.
/// </summary>
public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
		   try
		   {
			   if(ToKhaiInfo.SheetInfos[0] != null)
           Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
           if(ToKhaiInfo.SheetInfos[1] != null)
           Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
           if(ToKhaiInfo.SheetInfos[2] != null)
           Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
           if(ToKhaiInfo.SheetInfos[3] != null)
           Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
           if(ToKhaiInfo.SheetInfos[4] != null)
           Validate_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

           // Example: {3: 1} leaves tab 3 pink if it is pink and yellow if it is yellow, and turns
           // a white tab yellow. {3: 0} turns tab 3 white whatever its colour.
           foreach (KeyValuePair<int, int> level in levelWarning)
           {
               int tabIndex = level.Key;
               int warning = level.Value;
               // These two skips only avoid reassigning an unchanged colour; the chain below would
               // give the same result.
               if (warning == 2 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Pink) continue;
               if (warning == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Yellow) continue;

               if (warning == 2 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink) winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
               else if (warning == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White) winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
               else if (warning == 0) winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
           }
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Checks sheet 0. When the flag in D12 is true, R12 must not be empty, or it turns pink with the
/// message from cell E_17 and the tab is marked as an error. The prior-figure comparison runs next,
/// and the tab colour is set last.
/// </summary>
public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {  
              int SheetIndex = 0;                
              int msg = 0;    
              SheetView sheetView = winFpSpread.Sheets[0];   //lay currentsheet               
              // Row 12 is one-based, like the column indexes below; each Cells access subtracts
              // one.
              int rowIndex = 12;

				int colIndex_ngay = HTKKFile.ColumnLettersToIndex("R");

               int colIndex_Nam = HTKKFile.ColumnLettersToIndex("D");
   

                if (ConvertHelpers.ConvertToBool(sheetView.Cells[rowIndex - 1, colIndex_Nam - 1].Value))
                {
                    if(string.IsNullOrEmpty(sheetView.Cells[rowIndex - 1, colIndex_ngay - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex - 1, colIndex_ngay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")), 0);
                        msg = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, rowIndex - 1, colIndex_ngay - 1, false);
                    }
                }
                else
                {
                    // With the flag off, R12 loses any earlier pink mark, so unticking clears the
                    // error.
                    HTKKFile.RemoveValidate(sheetView, rowIndex - 1, colIndex_ngay - 1, false);
                }

                var cell_0 = GeneralFunctions.ArrayCellId("D_14");
                var item = GeneralFunctions.GetValueCustom(sheetView, cell_0[1] + 1, cell_0[0] + 1, "2");
			    // checkSoNamTruoc may turn the tab yellow on its own. It runs before the tab
			    // update below so that a yellow it sets survives when msg is 0.
			    checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(item));
			  
                // Example: msg 0 on a tab that checkSoNamTruoc left yellow keeps it yellow, and
                // msg 0 on a pink tab turns it white. msg 2 always ends pink.
                if (msg == 2 && winFpSpread.TabStrip[SheetIndex].BackColor == Color.Pink) return;
                if(msg == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == Color.Yellow) return;

                if (msg == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[SheetIndex].BackColor = Color.Pink;
                else if (msg == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == Color.White) winFpSpread.TabStrip[SheetIndex].BackColor = Color.Yellow;
                else if (msg == 0 && winFpSpread.TabStrip[SheetIndex].BackColor != Color.Yellow) winFpSpread.TabStrip[SheetIndex].BackColor = Color.White;
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Sheet 1 has no rules of its own here. It runs only the prior-figure comparison with the tick
/// state of D_10. Unticked, the compared cells lose their marks instead of being flagged, provided
/// a source file exists.
/// </summary>
public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {      
              SheetView sheetView = winFpSpread.Sheets[1];         
			  var cell_1 = GeneralFunctions.ArrayCellId("D_10");
			  var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
		      checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1 , Convert.ToBoolean(item));
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Runs the prior-figure comparison of sheet 2 with the tick state of D_34.
/// </summary>
public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {      
              SheetView sheetView = winFpSpread.Sheets[2];
             
			  var cell_1 = GeneralFunctions.ArrayCellId("D_34");
			  var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
			  
		      checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2 , Convert.ToBoolean(item));
			 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Runs the prior-figure comparison of sheet 3 with the tick state of D_34.
/// </summary>
public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {      
              SheetView sheetView = winFpSpread.Sheets[3];
             
			  var cell_1 = GeneralFunctions.ArrayCellId("D_34");
			  var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2"); 
			  
		      checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3 , Convert.ToBoolean(item));
			 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Runs the prior-figure comparison of sheet 4 with the tick state of C_32.
/// </summary>
public void Validate_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
		   try
		   {      
              SheetView sheetView = winFpSpread.Sheets[4];
			  var cell_1 = GeneralFunctions.ArrayCellId("C_32");
			  var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
		      checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4 , Convert.ToBoolean(item)); 
                
		   }
		   catch (Exception ex)
		   {
		     HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		     throw ex;
		   }
		}  
/// <summary>
/// Compares each unlocked input cell with its reference cell on the same row and marks a difference
/// yellow when isCheck is true. With isCheck false, each compared cell has its mark removed
/// instead. It runs only while the file chosen for the sheet exists and never reads that file
/// itself. It ends by updating the tab colour; errors are logged and not rethrown.
/// </summary>
private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, Boolean isCheck)
{
	try
	{
        var sheetView = winFpSpread.Sheets[sheetIndex];  

		// getPathDataFileOld returns [current-name path, previous-quarter file, previous-year
		// file]. When the period dates are missing all three are the current-name path.
		var pathInfo = this.getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
		var PathCurDataFile = "";
		var PathOldDataFile = "";

		// These stay 0 unless the sheet's branch below assigns them. Once set, they are one-based
		// column numbers.
		var col99Index = 0;
		var col90Index = 0;
		var col91Index = 0;
		var col92Index = 0;
		
		var colkIndex = 0; 
		var colQIndex = 0;
		var colRIndex = 0;

		var col44Index = 0;

		var col43Index = 0;
		var col32Index = 0;


		var i = 0;
		// msg is only ever set to 1 in this method, so of the tab rules at the end only the yellow
		// and white ones can fire.
		var msg = 0;

		// Sheet 0 gates its checks on index 2, the result of the previous-year name search, while
		// sheets 2 and 3 use index 0.
		if (sheetIndex == 0)
		{
			col90Index = HTKKFile.ColumnLettersToIndex("W");
			col91Index = HTKKFile.ColumnLettersToIndex("AC");
			PathCurDataFile = pathInfo[2];
		}

        if (sheetIndex == 2 || sheetIndex == 3)
        {
            col90Index = HTKKFile.ColumnLettersToIndex("W");
            col91Index = HTKKFile.ColumnLettersToIndex("AC");
            PathCurDataFile = pathInfo[0];
        }

		// Sheet 1 checks three pairs: K against O, M against R, and L against Q plus J.
		if (sheetIndex == 1)
		{
			col92Index = HTKKFile.ColumnLettersToIndex("M");
			col99Index = HTKKFile.ColumnLettersToIndex("R");
			col90Index = HTKKFile.ColumnLettersToIndex("K");
			col91Index = HTKKFile.ColumnLettersToIndex("O");
			colQIndex = HTKKFile.ColumnLettersToIndex("L");
			colRIndex = HTKKFile.ColumnLettersToIndex("Q");
			colkIndex = HTKKFile.ColumnLettersToIndex("J");
			PathCurDataFile = pathInfo[0];
			PathOldDataFile = pathInfo[1];
		}

		// Sheet 4 checks three pairs: T against AN, P against AP, and X against AO.
		if (sheetIndex == 4)
		{
			col43Index = HTKKFile.ColumnLettersToIndex("P");
			col32Index = HTKKFile.ColumnLettersToIndex("AP");
			col90Index = HTKKFile.ColumnLettersToIndex("T");
			col91Index = HTKKFile.ColumnLettersToIndex("AN");
			col92Index = HTKKFile.ColumnLettersToIndex("X");
			col44Index = HTKKFile.ColumnLettersToIndex("AO");
			PathCurDataFile = pathInfo[0];
			PathOldDataFile = pathInfo[1];
		}

		// The messages come from column E, zero-based rows 29 to 32, of the last sheet in the
		// workbook. Content1 goes with K, L, P and the sheet 0, 2 and 3 checks, Content2 with M,
		// and Content4 with T and X.
		var Content1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //TM
		var Content2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //TM
		var Content3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //TM
		var Content4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //TM

		// Only this sheet's static cells are walked. Their template row and column are one-based:
		// GetValueCustom takes them as they are, and Cells takes them minus one.
		var currentSheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];		

		if (sheetIndex == 1)
		{
			   // Index 0 of StaticCells is skipped here and in every other StaticCells loop of
			   // this class.
			   for (i = 1; i < currentSheetInfo.StaticCells.Count; i++)
			   {
                // The check runs when either candidate file exists. With neither file, cells keep
                // any mark they already have.
                if (File.Exists(PathCurDataFile) || File.Exists(PathOldDataFile))
                {
                   //Q5: K24 = O24
                   if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col90Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].Locked == false)
				   {
					 // Locked input cells are skipped, so a column closed by its checkbox is never
					 // flagged. Example: K24 holds 500 and O24 holds 450 with D_10 ticked, so K24
					 // turns yellow unless it is already pink.
					 var itemQ5 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col90Index, "NumberCellType");
					 var itemQ5_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col91Index - 1].Value;
					 if (ConvertHelpers.ConvertToDouble(itemQ5) != ConvertHelpers.ConvertToDouble(itemQ5_0) && isCheck)
			                  {
			                      // A pink cell already carries an error and is not overwritten by
			                      // the weaker warning. msg is then left as it was.
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, Content1);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, false);
			                  }
				   }
			        

		           //Q5: M24 = R24
			        if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col92Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1].Locked == false)
			        {
			      	var itemQ5 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col92Index, "NumberCellType");
			          	var itemQ5_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col99Index - 1].Value;
			                  if (ConvertHelpers.ConvertToDouble(itemQ5) != ConvertHelpers.ConvertToDouble(itemQ5_0) && isCheck)
			                  {
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1, Content2);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1, false);
			                  }
			        }

				  //Q5: L24 = Q24 + J24
				   if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == colQIndex && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colQIndex - 1].Locked == false)
				   {
					var itemQ5 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, colQIndex, "NumberCellType");
					var itemQ5_0 = Convert.ToDouble(sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colRIndex - 1].Value) + Convert.ToDouble(sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colkIndex - 1].Value);
			                  if (ConvertHelpers.ConvertToDouble(itemQ5) != ConvertHelpers.ConvertToDouble(itemQ5_0) && isCheck)
			                  {
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colQIndex - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colQIndex - 1, Content1);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colQIndex - 1, false);
			                  }
				   }
                }
			}
		}

		if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
		{
			for (i = 1; i < currentSheetInfo.StaticCells.Count; i++)
			{
                
                // Sheets 0, 2 and 3 compare only W against AC.
                if (File.Exists(PathCurDataFile))
                {
				if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col90Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].Locked == false)
				{
					// Example: W50 holds 1200 and AC50 holds 1000 with the box ticked, so W50
					// turns yellow. Equal values, or an unticked box, remove the mark.
					var itemQ6 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col90Index, "NumberCellType");
					var itemQ6_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col91Index - 1].Value;

					if (ConvertHelpers.ConvertToDouble(itemQ6) != ConvertHelpers.ConvertToDouble(itemQ6_0) && isCheck)
					{
						if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].BackColor != Color.Pink)
						{
							msg = 1;
							HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, Content1);
						}
					}
					else
                    {
					    HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, false);
                    }
				}
			  }
			}
		}

		if (sheetIndex == 4)
		{
			for (i = 1; i < currentSheetInfo.StaticCells.Count; i++)
			{
                // Sheet 4 runs when either the index 0 or the index 1 file exists, as sheet 1
                // does.
                if (File.Exists(PathCurDataFile) || File.Exists(PathOldDataFile))
                {
                
				if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col90Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].Locked == false)
				{
					var itemQ7 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col90Index, "NumberCellType");
					var itemQ7_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col91Index - 1].Value;
					if (ConvertHelpers.ConvertToDouble(itemQ7) != ConvertHelpers.ConvertToDouble(itemQ7_0) && isCheck)
			                  {
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, Content4);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1, false);
			                  }
				}

				// P is compared with AP, the column getSoKyTruoc fills from AJ of the index 0
				// file.
				if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col43Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col43Index - 1].Locked == false)
				{
					var itemQ7 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col43Index, "NumberCellType");
					var itemQ7_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col32Index - 1].Value;
					if (ConvertHelpers.ConvertToDouble(itemQ7) != ConvertHelpers.ConvertToDouble(itemQ7_0) && isCheck)
			                  {
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col43Index - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col43Index - 1, Content1);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col43Index - 1, false);
			                  }
				}
				// X is compared with AO, the column getSoKyTruoc fills from AF of the index 1
				// file.
				if (currentSheetInfo.StaticCells[i].CellTemplate.ColIndex == col92Index && sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1].Locked == false)
				{
					var itemQ7 = GeneralFunctions.GetValueCustom(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex, col92Index, "NumberCellType");
					var itemQ7_0 = sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col44Index - 1].Value;
					if (ConvertHelpers.ConvertToDouble(itemQ7) != ConvertHelpers.ConvertToDouble(itemQ7_0) && isCheck)
			                  {
			                      if (sheetView.Cells[currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1].BackColor != Color.Pink)
			                      {
			                          msg = 1;
			                          HTKKFile.SetNodeBackGroundYellow(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1, Content4);
			                      }
			                  }
			                  else
			                  {
			                       HTKKFile.RemoveValidate(sheetView, currentSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1, false);
			                  }
				}
			  }
			}
		}

		// msg 0 turns the tab white whatever its colour. Validate_0 and isValidDuLieuTK set the
		// tab again after this returns.
		if (msg == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;
		if(msg == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;

		if (msg == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
		else if (msg == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
		else if (msg == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
	}
	catch (Exception ex)
	{
		// Unlike in the public handlers, failures here are logged and swallowed. A failing row
		// ends the checks for this sheet but not the caller.
		HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
	}
}
/// <summary>
/// Fills a sheet's reference columns, and optionally its input columns, from saved data files of
/// earlier periods. isCheckLayDl false or a missing file takes the reset branch. isReadDataFile
/// true forbids writing input columns, and callIsCheck true also keeps loaded values out of them,
/// while reference columns are still filled. AutoBindData passes (true, true, true) and ButtonClick
/// passes (false, tick, false).
/// </summary>
private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
{
	try
	{
		List<string> pathInfo = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

		// pathOldDataFile holds index 0, the path built from the period. pathOldOldDataFile holds
		// index 1, the previous-quarter match, and pathCurDataFile holds index 2, the
		// previous-year match.
		var pathOldDataFile = pathInfo[0];
		var pathOldOldDataFile = pathInfo[1];
		var pathCurDataFile = pathInfo[2];

		// influences defaults to index 2, and only sheet 0 keeps that default.
		var influences = pathCurDataFile;
		// Stays empty unless sheet 1 or 4 sets it. File.Exists on an empty string is false, so the
		// step that reads it falls to its reset branch.
		var influences_Q01 = "";
		
		var sheetView = winFpSpread.Sheets[sheetIndex];
		int col90Index = 0, col91Index = 0, col92Index = 0, col44Index = 0;

		var col99Index = 0;
		var col93Index = 0;
		var col46Index = 0;
		var col45Index = 0;
		var colRIndex = 0;

		// Sheet 0 copies column R of the index 2 file into AC, and into W when called from a
		// click.
		if (sheetIndex == 0)
		{
			col99Index = HTKKFile.ColumnLettersToIndex("R");
			col90Index = HTKKFile.ColumnLettersToIndex("W");
			col91Index = HTKKFile.ColumnLettersToIndex("AC");
		}

		if (sheetIndex == 2 || sheetIndex == 3)
		{
			influences = pathOldDataFile;
			col99Index = HTKKFile.ColumnLettersToIndex("R");
			col90Index = HTKKFile.ColumnLettersToIndex("W");
			col91Index = HTKKFile.ColumnLettersToIndex("AC");
		}

		// Sheet 1 keys the first step on J of the index 0 file, feeding O and K, and the later
		// steps on L, feeding Q, L, R and M.
		if (sheetIndex == 1)
		{
			influences = pathOldDataFile;
			influences_Q01 = pathOldOldDataFile;
			col99Index = HTKKFile.ColumnLettersToIndex("J");
			col90Index = HTKKFile.ColumnLettersToIndex("K");
			col91Index = HTKKFile.ColumnLettersToIndex("O");
			col93Index = HTKKFile.ColumnLettersToIndex("L");
			col45Index = HTKKFile.ColumnLettersToIndex("Q");
			col46Index = HTKKFile.ColumnLettersToIndex("M");
			colRIndex = HTKKFile.ColumnLettersToIndex("R");
		}

		// Sheets 0 to 3 run three steps in order: the main file into the J- or R-keyed columns,
		// the index 1 file into the L-keyed columns, and the index 0 file into R and M on sheet 1
		// only.
		if(sheetIndex == 0 || sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
		{
			if (File.Exists(influences) && isCheckLayDl)
			{
				HTKKCMCSheetInfo spreadSheet2 = new HTKKCMCSheetInfo();
				spreadSheet2.GetDetailSheetInfo(influences);

				for (int i = 1; i < spreadSheet2.StaticCells.Count; i++)
				{
					// The row comes from the saved file's cell template, not from the current
					// sheet, so both forms must share the same row layout.
					if (spreadSheet2.StaticCells[i].CellTemplate.ColIndex == col99Index)
					{
						var rowIndex = spreadSheet2.StaticCells[i].CellTemplate.RowIndex - 1;
						// Example on sheet 0: a saved R60 of -300 lands in AC60, and also in W60
						// when ButtonClick_0 is the caller.
						sheetView.Cells[rowIndex, col91Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet2.StaticCells[i].Value);
				        if (isReadDataFile == false && callIsCheck == false)
                        {
                           sheetView.Cells[rowIndex, col90Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet2.StaticCells[i].Value);
                        }
				           
					}
				}
			}
			else
			{
				// Reached with the box unticked or without the file. Rows come from the current
				// sheet's static cells in the key column, and the input column is zeroed while the
				// reference column keeps its old value.
				for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
				{
					if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col99Index)
					{
                        if (isReadDataFile == false)
                        {                       
                           sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].Value = 0;
                        }
				          
					}
				}
			}


			// For sheets 0, 2 and 3, influences_Q01 is empty here, so only sheet 1 can read a file
			// in this step.
			if (File.Exists(influences_Q01) && isCheckLayDl)
			{
				HTKKCMCSheetInfo spreadSheet1 = new HTKKCMCSheetInfo();
				spreadSheet1.GetDetailSheetInfo(influences_Q01);

				for (int i = 1; i < spreadSheet1.StaticCells.Count; i++)
				{
					if (spreadSheet1.StaticCells[i].CellTemplate.ColIndex == col93Index)
					{
						var rowIndex = spreadSheet1.StaticCells[i].CellTemplate.RowIndex - 1;
						sheetView.Cells[rowIndex, col45Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                        if (isReadDataFile == false && callIsCheck == false)
                        {
                            if (sheetIndex == 1)
                            {
                                // On sheet 1, col93Index - 3 is column J: L is one-based 12, minus
                                // one for the zero base, then two more columns back. Example: a
                                // saved L of 200 and a current J of 50 give L = 250.
                                sheetView.Cells[rowIndex, col93Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value) + ConvertHelpers.ConvertToDouble(sheetView.Cells[rowIndex, col93Index - 3].Value);
                            }
                            else
                            {
                                sheetView.Cells[rowIndex, col93Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                            }
                        }
					}
				}
			}
			else
			{
				for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
				{
					if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col93Index)
					{
                        if (isReadDataFile == false)
                        {
                            // With no previous-quarter file, L is set to J alone. This matches
                            // what CellChange_1 does while D_10 is unticked.
                            sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col93Index - 1].Value = ConvertHelpers.ConvertToDouble(sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col93Index - 3].Value);
                        }
				          
					}
				}
			}

			// On sheet 1 this is the same index 0 file the first step read. Here its L values feed
			// R, and M when called from a click.
			if (File.Exists(pathOldDataFile) && isCheckLayDl)
			{
				HTKKCMCSheetInfo spreadSheet = new HTKKCMCSheetInfo();
				spreadSheet.GetDetailSheetInfo(pathOldDataFile);

				for (int i = 1; i < spreadSheet.StaticCells.Count; i++)
				{
					if (sheetIndex == 1)
					{
						if (spreadSheet.StaticCells[i].CellTemplate.ColIndex == col93Index)
						{
							sheetView.Cells[spreadSheet.StaticCells[i].CellTemplate.RowIndex - 1, colRIndex - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet.StaticCells[i].Value);
                            if (isReadDataFile == false && callIsCheck == false)
                            {
                                 sheetView.Cells[spreadSheet.StaticCells[i].CellTemplate.RowIndex - 1, col46Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet.StaticCells[i].Value);
                            }
						}
					}
				}
			}
			else
			{
				// Without that file, or with the box unticked, M is zeroed on rows keyed by column
				// L of sheet 1.
				for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
				{
					if (sheetIndex == 1)
					{
						if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col93Index)
						{
                            if (isReadDataFile == false)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col46Index - 1].Value = 0;
                            }
						}
					}
				}
			}


		}
		else
		{

			// Sheet 4 reads the index 1 file first, AB into AN and T and AF into AO and X, then
			// the index 0 file, AJ into AP and P.
			if (sheetIndex == 4)
			{
				influences = pathOldDataFile;
				influences_Q01 = pathOldOldDataFile;
				var colIndexA = HTKKFile.ColumnLettersToIndex("P");
				var colIndexB = HTKKFile.ColumnLettersToIndex("AJ");
				var colIndexC = HTKKFile.ColumnLettersToIndex("AP");
				col99Index = HTKKFile.ColumnLettersToIndex("AB");
				col90Index = HTKKFile.ColumnLettersToIndex("T");
				col91Index = HTKKFile.ColumnLettersToIndex("AN");
				col93Index = HTKKFile.ColumnLettersToIndex("AF");
				col92Index = HTKKFile.ColumnLettersToIndex("X");
				col44Index = HTKKFile.ColumnLettersToIndex("AO");

				if (File.Exists(influences_Q01) && isCheckLayDl)
				{
					HTKKCMCSheetInfo spreadSheet1 = new HTKKCMCSheetInfo();
					spreadSheet1.GetDetailSheetInfo(influences_Q01);

					for (int i = 1; i < spreadSheet1.StaticCells.Count; i++)
					{

						if (spreadSheet1.StaticCells[i].CellTemplate.ColIndex == col99Index)
						{
							var rowIndex = spreadSheet1.StaticCells[i].CellTemplate.RowIndex - 1;
							sheetView.Cells[rowIndex, col91Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                            if (isReadDataFile == false && callIsCheck == false)
                            {
                                 sheetView.Cells[rowIndex, col90Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                            }
						}
						if (spreadSheet1.StaticCells[i].CellTemplate.ColIndex == col93Index)
						{
							var rowIndex = spreadSheet1.StaticCells[i].CellTemplate.RowIndex - 1;
							sheetView.Cells[rowIndex, col44Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                            // Unlike the other loaded input columns, X is written whenever
                            // isReadDataFile is false, whatever callIsCheck says.
                            if (isReadDataFile == false)
                            {
                                sheetView.Cells[rowIndex, col92Index - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet1.StaticCells[i].Value);
                            }
						}
					}
				}
				else
				{
					// In the reset branch T and X are zeroed on rows keyed by AB and AF, while AN
					// and AO keep their values.
					for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
					{
						if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col99Index)
						{
                            if (isReadDataFile == false)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col90Index - 1].Value = 0;
                            }
							
						}
						if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col93Index)
						{
                            if (isReadDataFile == false)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col92Index - 1].Value = 0;
                            }
						}
					}
				}

				if (File.Exists(influences) && isCheckLayDl)
				{
					HTKKCMCSheetInfo spreadSheet2 = new HTKKCMCSheetInfo();
					spreadSheet2.GetDetailSheetInfo(influences);

					for (int i = 1; i < spreadSheet2.StaticCells.Count; i++)
					{
						if (spreadSheet2.StaticCells[i].CellTemplate.ColIndex == colIndexB)
						{
							var rowIndex = spreadSheet2.StaticCells[i].CellTemplate.RowIndex - 1;
							sheetView.Cells[rowIndex, colIndexC - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet2.StaticCells[i].Value);
                            if (isReadDataFile == false && callIsCheck == false)
                            {
                                sheetView.Cells[rowIndex, colIndexA - 1].Value = ConvertHelpers.ConvertToDouble(spreadSheet2.StaticCells[i].Value);
                            }
						}
					}
				}
				else
				{
					for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
					{
						if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIndexB)
						{
                            if (isReadDataFile == false)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIndexA - 1].Value = 0;
                            }					
						}
					}
				}
			}
		}
	}
	catch (Exception ex)
	{
		// Logged and not rethrown. A failure partway leaves the cells written before it in place.
		HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
	}
}
/// <summary>
/// Builds the candidate file paths under DATAFILES\mst. The list holds three entries, all the
/// current-name path when TuNgay or DenNgay is empty. Failures are logged, and the list built so
/// far is returned.
/// </summary>
private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
		{
		// The Adds happen only on the two return paths inside the try. After a failure the list is
		// empty, and a caller indexing it throws into its own catch, which logs the error.
		var list = new List<string>();
	  try
	  {
              	    
		   // The sheet's DataFile is joined under the tax code from TTinChung, and the period
		   // suffixes are appended below.
		   var PathCurDataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
		   var PathOldDataFile = PathCurDataFile;
		   var PathOldOldDataFile = PathCurDataFile;
		   var daytoQ = "";
		   var daydenQ = "";
	            if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
	            {
	                list.Add(PathCurDataFile);          
	                list.Add(PathOldDataFile);
	                list.Add(PathOldOldDataFile);
	                return list;
	            }

		  
                // Each date is split on '/'; the first two parts are kept and the third is lowered
                // by one. Example: parts "A", "B" and "10" give "AB9".
                daytoQ = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] +
                         (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                daydenQ = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] +
                          (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
		  
			
		   // The directory searched uses the tax code from HeaderInfo, not from TTinChung.
		   var pathMST = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
           var dinfo = new DirectoryInfo(pathMST);
                if (sheetIndex == 0)
                {
                    // Appends "_", Nam minus one, both shifted dates and the version with every
                    // '.' and '_' removed, then ".xml".
                    PathCurDataFile = PathCurDataFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + daytoQ + "_" + daydenQ + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // The search drops "_GND" from the name and takes the first directory entry
                    // whose name contains the pattern. GetFiles order decides between several
                    // matches.
                    string FileName = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_GND", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";
                    if (dinfo.Exists)
                    {
                        FileInfo[] fileInfos = dinfo.GetFiles();
                        if (fileInfos.Length > 0)
                            foreach (FileInfo fi in fileInfos)
                            {
                                if (fi.Name.Contains(FileName))
                                {
                                    // Only this branch sets index 2; for other sheets it stays the
                                    // plain base path.
                                    PathOldOldDataFile = pathMST + "\\" + fi.Name;
                                    break;
                                }
                            }
                    }
                }

                if (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                {
                    // Appends "_Q0", the quarter and Nam minus one, then the shifted dates and the
                    // version, to form index 0.
                    PathCurDataFile = PathCurDataFile + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + daytoQ + "_" + daydenQ + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    int Qno = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int yearno = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    // StartMonth and values are taken for the current quarter and year, before the
                    // step back below.
                    int StartMonth = GeneralFunctions.GetNgayDauQuy(Qno, yearno, 1, 1).Month;
                    var values = GeneralFunctions.GetQuyNamByThangNam(StartMonth, yearno, HeaderInfo.NgayBatDauNamTaiChinh);

                    // Example: quarter 1 steps back to quarter 4 of the year before, and quarter 3
                    // steps back to quarter 2 of the same year.
                    if (Qno == 1)
                    {
                        Qno = 4;
                        yearno--;
                    }
                    else
                    {
                        Qno--;
                    }

                    string navenAmReferences = "";
                    values.TryGetValue(Qno.ToString(), out navenAmReferences);
                    if (yearno == ConvertHelpers.ConvertToInt(navenAmReferences, 0)) // neu ky truoc la ky cung nam tc la 4 thi se lay ky 3 cua nam (sau khi tru 1) va nguoc lai
                    {
                        // A match must contain DataFile plus "_Q0", the previous quarter and the
                        // mapped year, and also the version suffix. The first hit becomes index 1.
                        string FileName = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + Qno.ToString() + navenAmReferences;
                        string DuoiFile = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (dinfo.Exists)
                        {
                            FileInfo[] fileInfos = dinfo.GetFiles();
                            if (fileInfos.Length > 0)
                                foreach (FileInfo fi in fileInfos)
                                {
                                    if (fi.Name.Contains(FileName) && fi.Name.Contains(DuoiFile))
                                    {
                                        PathOldDataFile = pathMST + "\\" + fi.Name;
                                        break;
                                    }
                                }
                        }
                    }
                }

                if (sheetIndex == 4)
                {
                    int yearno = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    // Index 0 of sheet 4 is built only from Nam minus one and fixed segments, not
                    // from daytoQ and daydenQ.
                    PathCurDataFile = PathCurDataFile + "_Q04" + (yearno - 1).ToString() + "_0110" + (yearno - 1).ToString() + "_3112" + (yearno - 1).ToString() + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // Qno is Quy minus one without wrapping: quarter 3 gives 2, and quarter 1
                    // gives 0.
                    int Qno = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) - 1;

                    int StartMonth = GeneralFunctions.GetNgayDauQuy(Qno, yearno, 1, 1).Month;
                    var values = GeneralFunctions.GetQuyNamByThangNam(StartMonth, yearno, HeaderInfo.NgayBatDauNamTaiChinh);

                    string navenAmReferences = "";
                    values.TryGetValue(Qno.ToString(), out navenAmReferences);
                    if (yearno == ConvertHelpers.ConvertToInt(navenAmReferences, 0)) // neu ky truoc la ky cung nam tc la 4 thi se lay ky 3 cua nam (sau khi tru 1) va nguoc lai
                    {
                        string FileName = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + Qno.ToString() + navenAmReferences;
                        string DuoiFile = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (dinfo.Exists)
                        {
                            FileInfo[] fileInfos = dinfo.GetFiles();
                            if (fileInfos.Length > 0)
                                foreach (FileInfo fi in fileInfos)
                                {
                                    if (fi.Name.Contains(FileName) && fi.Name.Contains(DuoiFile))
                                    {
                                        PathOldDataFile = pathMST + "\\" + fi.Name;
                                        break;
                                    }
                                }
                        }
                    }
                }
                // The order is fixed: index 0 is the built path, index 1 the quarter match and
                // index 2 the year match, and callers rely on it.
                list.Add(PathCurDataFile);
                list.Add(PathOldDataFile);
                list.Add(PathOldOldDataFile);
            }
	   	    catch (Exception ex)
	   	    {
	     	  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
	   	    }
   return list;
		}  
	#region Xử lý sự kiện khi thay đổi dữ liệu trên excel

	/// <summary>
	/// Negates a positive number typed into one of the listed R or W cells of sheet 0, so typed
	/// values there end up zero or negative. The position becomes a letters_row key such as "R_49",
	/// built from the one-based iRow and iCol and looked up in arCell. Example: typing 150 into R49
	/// stores -150, and since -150 is not positive, a second change event leaves it as it is.
	/// </summary>
	public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string arCell = "R_49;W_49;R_60;W_60;R_70;W_70;R_79;W_79;R_83;W_83;R_87;W_87;R_91;W_91;R_95;W_95;R_104;W_104;R_157;W_157;";
				
				// The method is static and keyed to the active sheet, so an event from another
				// sheet changes nothing.
				if (winFpSpread.ActiveSheetIndex == 0)
				{
					string currentCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
					// Keys are separated by ';', and IndexOf succeeds when the key appears
					// anywhere in the string. Zero and negative values are left as typed.
					if (arCell.IndexOf(currentCell) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
					{
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
					}
				}
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


	 /// <summary>
	 /// On an edit in column J, recomputes L on the same row of the active sheet: J plus Q while
	 /// sheet 1's D_10 is ticked, and J alone otherwise. Example: J 100 and Q 40 give L 140 when
	 /// ticked and 100 when not. Edits in any other column change nothing.
	 /// </summary>
	 public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) 
        {
            try
            {
				// The tick is read from Sheets[1], while the write goes to ActiveSheet; the two
				// are the same sheet when the event comes from sheet 1.
				SheetView sheetView = winFpSpread.Sheets[1];
				var cell_1 = GeneralFunctions.ArrayCellId("D_10");
				var item = GeneralFunctions.GetValueCustom(sheetView, cell_1[1] + 1, cell_1[0] + 1, "2");
				if (Convert.ToBoolean(item))
				{
				if ((int)iCol == HTKKFile.ColumnLettersToIndex("J"))
					{
						winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("J") - 1].Value) + ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value);
					}
				}
				else
				{
				if ((int)iCol == HTKKFile.ColumnLettersToIndex("J"))
					{
						winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value =  ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("J") - 1].Value);
					}
				}
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


	/// <summary>
	/// Negates a positive number typed into one of the listed R or W cells of sheet 2, using the
	/// same key lookup as CellChange_0. Example: 80 typed into W63 becomes -80.
	/// </summary>
	public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string arCell = "R_41;W_41;R_43;W_43;;R_46;W_46;R_48;W_48;R_49;W_49;R_52;W_52;R_55;W_55;R_57;W_57;R_63;W_63;R_68;W_68;R_69;;W_69;R_70;W_70;R_71;W_71;R_72;W_72;R_89;W_89;R_91;W_91;R_93;W_93;R_96;W_96;R_98;W_98;R_100;W_100";

				if (winFpSpread.ActiveSheetIndex == 2)
				{
					string currentCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
								if (arCell.IndexOf(currentCell) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
					{
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
					}
				}
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

	/// <summary>
	/// Negates a positive number typed into one of the listed R or W cells of sheet 3, using the
	/// same key lookup as CellChange_0. Example: 45 typed into R121 becomes -45, and a value
	/// already negative stays as typed.
	/// </summary>
	public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string arCell = "R_48;W_48;R_75;W_75;R_76;W_76;R_84;W_84;R_87;W_87;R_89;W_89;R_95;W_95;R_100;W_100;R_101;W_101;R_102;W_102;R_103;W_103;R_104;W_104;R_121;W_121;R_123;W_123;R_125;W_125;R_127;W_127;R_129;W_129;R_130;W_130;R_132;W_132;R_134;W_134";
                
				if (winFpSpread.ActiveSheetIndex == 3)
				{
                  string currentCell = HTKKFile.ColumnIndexToLetters( (int)iCol) + "_" + iRow.ToString();
                  if (arCell.IndexOf(currentCell) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
				  {
                      winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
				  }
                }
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

	#endregion
	}
}
