/*
 * Connects the inpatient doctor workstation to a clinical pathway library that is loaded at run
 * time and called only through reflection. InitPathway checks a system parameter, loads the
 * library from the application folder and keeps its CPAccess type in a static field. Every other
 * public method reads that field, so InitPathway must have returned true first. Outgoing calls
 * pass workstation entities through the Pack methods, which copy their tables into new DataSets
 * and rename or add columns to the names the library reads. Results come back as plain objects and
 * are turned into strings, flags or counts, and RequestClinicalPathwayInfo maps a returned advice
 * DataSet back into HtAdvice rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using ValvoDex.HiS.DE;
using ValvoDex.HiS.Inhos.DE;
using ValvoDex.HiS.Inhos.Const;

namespace ValvoDex.HiS.Extend.ClinicalPathway
{
    /// <summary>
    /// 临床路径
    /// </summary>
    public class PathwayDoctor
    {
        /// <summary>
        /// 临床路径医生工作站接口访问类
        /// </summary>
        private static Type pathwayAccess;

        /// <summary>
        /// 临床医生工作站初始化，如果参数设置里使用临床路径，则获取临床路径接口程序集
        /// </summary>
        /// <returns>true成功,false失败</returns>
        public static bool InitPathway()
        {
            // Unless parameter 700413 reads exactly "1", nothing is loaded and pathwayAccess keeps
            // its previous value, which is null if no earlier call succeeded.
            if (new GmParams()[700413].Value != "1")
                return false;

            // The library must sit in the executable's own folder under this fixed file name.
            string filePath = Application.StartupPath + "\\ValvoDex.ClinicalPathway.dll";
            if (!File.Exists(filePath))
            {
                Message.ShowWarning("无法加载临床路径相关接口文件！");
                return false;
            }

            // Assembly.LoadFile takes the absolute path built above. GetType returns null when the
            // name is not in the assembly, yet true is still returned below, so the later calls
            // depend on the type being present.
            Assembly assembly = Assembly.LoadFile(filePath);
            pathwayAccess = assembly.GetType("ValvoDex.ClinicalPathway.CPAccess");

            return true;
        }

        /// <summary>
        /// 临床医生工作站病人数据转换为 临床路径3.0需要的病人数据
        /// 方法1、2、3有使用
        /// </summary>
        /// <param name="hmPatientPathway"></param>
        /// <returns></returns>
        private static DataSet PackPathwayPatient(HmPatient hmPatientPathway)
        {
            DataSet dsPatientInfoOut = new DataSet();
            // Copying keeps the renames and status edits below off the caller's HmPatient.
            dsPatientInfoOut.Tables.Add(hmPatientPathway.EntitySet.Copy());

            // 与 临床路径接口数据集的列名不同临床工作站数据表的列名处理
            dsPatientInfoOut.Tables[0].Columns[HmPatient.INHOS_ID].ColumnName = "HIS_PATIENT_ID";
            dsPatientInfoOut.Tables[0].Columns[HmPatient.PATIENT_NO].ColumnName = "PATIENT_CODE";

            // 接口对病人状态的处理与住院收费系统不一样的处理
            foreach (DataRow r in dsPatientInfoOut.Tables[0].Rows)
            {
                // DBNull and empty text both read as empty here; such rows get status "1", and any
                // other status is sent unchanged.
                if (string.IsNullOrEmpty(r["STATUS"].ToString()))
                {
                    r["STATUS"] = "1";
                }
            }
            return dsPatientInfoOut;
        }

        /// <summary>
        /// 临床医生工作站病人诊断数据转换为 临床路径3.0需要的病人诊断数据
        /// 方法2有使用
        /// </summary>
        /// <param name="htDiagnose"></param>
        /// <returns></returns>
        private static DataSet PackPathwayDiagnose(HtDiagnose htDiagnose)
        {
            DataSet dsPatientDiagnoseOut = new DataSet();
            // As in PackPathwayPatient, the copy keeps the renames and added columns off the
            // caller's diagnosis entity.
            dsPatientDiagnoseOut.Tables.Add(htDiagnose.EntitySet.Copy());

            // 与 临床路径接口数据集的列名不同临床工作站数据表的列名处理
            dsPatientDiagnoseOut.Tables[0].Columns["HT_DIAGNOSE_ID"].ColumnName = "ITEM_ID";
            dsPatientDiagnoseOut.Tables[0].Columns["DIAGNOSE_NAME"].ColumnName = "ITEM_NAME";

            // Both new columns start as DBNull and are then filled with the same constants in
            // every row, so the library never sees a per-row difference in these two fields.
            dsPatientDiagnoseOut.Tables[0].Columns.Add("MAIN_FLAG");
            dsPatientDiagnoseOut.Tables[0].Columns.Add("ACCESS_TYPE");
            foreach (DataRow r in dsPatientDiagnoseOut.Tables[0].Rows)
            {
                r["MAIN_FLAG"] = "1"; // 1:主诊断,2非主诊断
                r["ACCESS_TYPE"] = "1"; // 1:西医,2中医
            }
            return dsPatientDiagnoseOut;
        }

        /// <summary>
        /// 临床医生工作站医嘱数据转换为 临床路径3.0需要的医嘱数据
        /// 方法1有使用
        /// </summary>
        /// <param name="htAdvice"></param>
        /// <returns></returns>
        private static DataSet PackPathwayAdvice(HtAdvice htAdvice)
        {
            DataSet dsAdviceOut = new DataSet();
            dsAdviceOut.Tables.Add(htAdvice.EntitySet.Copy());

            // 与 临床路径接口数据集的列名不同临床工作站数据表的列名处理
            DataTable dt = dsAdviceOut.Tables[0];
            // Several target names (ITEM_ID, ITEM_CODE, ITEM_NAME, PRICE, ADVICE_PHARM_TYPE,
            // ADVICE_PHARM_TYPE_NAME, USAGE_ID, FREQUENCY_ID, AMOUNT, AMOUNT_UNIT) are the same
            // ones RequestClinicalPathwayInfo reads from the DataSet the library returns, so a
            // rename here has to be matched there.
            dt.Columns["HT_ADVICE_ID"].ColumnName = "HIS_ID";
            dt.Columns["LAST_EXE_DATE"].ColumnName = "EXE_DATE";
            dt.Columns["STOP_DATE"].ColumnName = "CANCEL_DATE";
            dt.Columns["GM_ADVICE_ID"].ColumnName = "ITEM_ID";
            dt.Columns["ADVICE_CODE"].ColumnName = "ITEM_CODE";
            dt.Columns["ADVICE_NAME"].ColumnName = "ITEM_NAME";
            dt.Columns["USAGE_CODE"].ColumnName = "USAGE_ID";
            dt.Columns["FREQUENCY_CODE"].ColumnName = "FREQUENCY_ID";
            dt.Columns["PREPARE_NUM"].ColumnName = "AMOUNT";
            dt.Columns["PREPARE_UNIT"].ColumnName = "AMOUNT_UNIT";
            dt.Columns["PHARM_TYPE"].ColumnName = "ADVICE_PHARM_TYPE";
            dt.Columns["PHARM_TYPE_NAME"].ColumnName = "ADVICE_PHARM_TYPE_NAME";
            dt.Columns["INHOS_PRICE"].ColumnName = "PRICE";

            // Columns.Add throws DuplicateNameException if the copied table already has a STATUS
            // column.
            dt.Columns.Add("STATUS");
            foreach (DataRow r in dsAdviceOut.Tables[0].Rows)
            {
                // 医嘱的状态-没有取消、停止全部设置为有效
                r["STATUS"] = "1"; // 1:有效医嘱,2作废医嘱,3停止医嘱,4取消医嘱(出院径之后产生的药品医嘱为取消医嘱,其他状态为作废。如果院方无法判断是出院还是其他状态，医嘱全作为作废状态)
                // 医嘱用法处理
                if (!string.IsNullOrEmpty(r["FREQUENCY_MEMO"].ToString()))
                {
                    // The memo is appended only in the outgoing copy: a name "每日两次" with memo "饭后"
                    // is sent as "每日两次(饭后)", and an empty memo leaves the name as it is.
                    r["FREQUENCY_NAME"] = r["FREQUENCY_NAME"].ToString() + "(" + r["FREQUENCY_MEMO"].ToString() + ")";
                }
                // 手术
                if (r["ADVICE_TYPE_CODE"].ToString() == "901007")
                {
                    // PUBLIC2 and PUBLIC3 carry the anaesthesia code and name;
                    // RequestClinicalPathwayInfo reads them back from these same columns for rows
                    // of type 901007.
                    r["PUBLIC1"] = "1"; // 手术台次不为空，需要做拆分的医嘱
                    r["PUBLIC2"] = r["ANAESTHESIA_CODE"].ToString();
                    r["PUBLIC3"] = r["ANAESTHESIA_NAME"].ToString();
                }
                else
                {
                    // For every other row the three columns are blanked, so values the workstation
                    // held in them are not passed on.
                    r["PUBLIC1"] = r["PUBLIC2"] = r["PUBLIC3"] = string.Empty;
                }
            }
            return dsAdviceOut;
        }

        /// <summary>
        /// 入径病人信息同步
        /// </summary>
        /// <param name="hmPatientPathway"></param>
        /// <returns></returns>
        public static string GetPathwayPatientId(HmPatient hmPatientPathway)
        {
            DataSet dsPatientInfoOut = PackPathwayPatient(hmPatientPathway);

            MethodInfo RequestClinicalPathwayPatientMI = pathwayAccess.GetMethod("RequestClinicalPathwayPatient");
            // Static methods are invoked with a null target. The user id comes from the logged-in
            // User.Id rather than from a parameter. An exception thrown inside the library arrives
            // wrapped in TargetInvocationException.
            object objRet = RequestClinicalPathwayPatientMI.Invoke(null, new object[] { User.Id, dsPatientInfoOut });

            // Null, a non-string result and an empty string all become string.Empty, so callers
            // need only one emptiness check.
            if (objRet is string && !string.IsNullOrEmpty(objRet as string))
            {
                return objRet as string;
            }
            return string.Empty;
        }

        /// <summary>
        /// 请求病人入径
        /// </summary>
        public static string RequestEnterClinicalPathway(string hisUserID, HmPatient hmPatientPathway, HtDiagnose htDiagnose)
        {
            DataSet dsPatientInfoOut = PackPathwayPatient(hmPatientPathway);
            DataSet dsPatientDiagnoseOut = PackPathwayDiagnose(htDiagnose);

            MethodInfo RequestEnterClinicalPathwayMI = pathwayAccess.GetMethod("RequestEnterClinicalPathway");
            object objRet = RequestEnterClinicalPathwayMI.Invoke(null, new object[] { hisUserID, dsPatientInfoOut, dsPatientDiagnoseOut });

            // Same result handling as GetPathwayPatientId.
            if (objRet is string && !string.IsNullOrEmpty(objRet as string))
            {
                return objRet as string;
            }
            return string.Empty;
        }

        /// <summary>
        /// 请求病人退径
        /// </summary>
        /// <returns>true成功，false失败</returns>
        public static bool RequestLeaveClinicalPathway(string hisUserID, HmPatient hmPatientPathway)
        {
            DataSet dsPatientInfoOut = PackPathwayPatient(hmPatientPathway);

            // Unlike the other calls, this one goes through InvokeMember restricted to public
            // static members, and it passes the constant true as the third argument.
            object objRet =
                pathwayAccess.
                    InvokeMember("RequestLeaveClinicalPathway",
                        BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                        null, null, new object[] { hisUserID, dsPatientInfoOut, true });

            // Only a boxed int equal to 1 counts as success; any other value or type, null
            // included, gives false.
            if (objRet is int && (int)objRet == 1)
                return true;

            return false;
        }

        /// <summary>
        /// 打开计划医嘱窗口
        /// 使用  临床路径的数据集 中如果数据为空该字段对应的控件，显示为空，字段既不传入亦不传出
        ///        有整张医嘱信息 医工数据集
        ///        有操作类型
        /// 修改数据集 中如果数据为空该字段对应的控件，显示为空，回传数据该字段为空
        ///        有新的整张医嘱  临床路径数据集
        /// </summary>
        public static HtAdvice RequestClinicalPathwayInfo(string hisUserID, HmPatient hmPatientPathway, string requestType)
        {
            // When the library returns something other than a DataSet, this empty entity is
            // returned. A DataSet without tables, or any unmatched item, yields null instead, so
            // callers must tell the two apart.
            HtAdvice htAdvice = new HtAdvice();
            DataSet dsSelected = PackPathwayPatient(hmPatientPathway);

            MethodInfo RequestClinicalPathwayInfoMI = pathwayAccess.GetMethod("RequestClinicalPathwayInfo");
            object objRet = RequestClinicalPathwayInfoMI.Invoke(null, new object[] { hisUserID, dsSelected, requestType });

            if (objRet is DataSet)
            {
                DataSet dsAdviceOut = objRet as DataSet;
                if (dsAdviceOut.Tables.Count > 0)
                {
                    // These lookup entities are created once and refilled for each row, so each
                    // Fill or Query replaces the previous row's result.
                    GmAdvice gmAdvice = new GmAdvice();
                    GmPharm gmPharm = new GmPharm();
                    GmHerbal gmHerbal = new GmHerbal();
                    GmFrequency gmFrequency = new GmFrequency();

                    // Select with no filter returns every row of the first table, in table order.
                    DataRow[] rows = dsAdviceOut.Tables[0].Select();
                    for (int i = 0; i < rows.Length; i++)
                    {
                        DataRow r = rows[i];
                        htAdvice.Add();
                        // Every appended row receives the same HtAdviceId value "1".
                        htAdvice.HtAdviceId = "1";
                        htAdvice.GmAdviceId = r["ITEM_ID"].ToString();
                        htAdvice.AdviceCode = r["ITEM_CODE"].ToString();
                        htAdvice.AdviceName = r["ITEM_NAME"].ToString();
                        htAdvice.CommonName = r["COMMON_NAME"].ToString();
                        htAdvice.Spec = r["SPEC"].ToString();
                        htAdvice.GroupIndex = r["GROUP_INDEX"].ToString();
                        htAdvice.StandingFlag = r["STANDING_FLAG"].ToString();
                        htAdvice.StandingFlagName = r["STANDING_FLAG_NAME"].ToString();
                        htAdvice.Dosage = r["DOSAGE"].ToString();
                        htAdvice.DosageUnit = r["DOSAGE_UNIT"].ToString();
                        htAdvice.InhosPrice = r["PRICE"].ToString();
                        htAdvice.PharmType = r["ADVICE_PHARM_TYPE"].ToString();
                        htAdvice.PharmTypeName = r["ADVICE_PHARM_TYPE_NAME"].ToString();
                        htAdvice.UsageCode = r["USAGE_ID"].ToString();
                        htAdvice.UsageName = r["USAGE_NAME"].ToString();
                        htAdvice.FrequencyCode = r["FREQUENCY_ID"].ToString();

                        // 预开始标志、预开始时间处理
                        if (!string.IsNullOrEmpty(r["DELAY_DAYS"].ToString()) && Convert.ToDouble(r["DELAY_DAYS"].ToString()) != 0)
                        {
                            htAdvice.PreStartFlag = "1";
                            htAdvice.PreStartTime = Convert.ToDateTime(ValvoDex.Utils.SysDate).Date.AddDays(Convert.ToDouble(r["DELAY_DAYS"].ToString())).ToString();
                        }

                        // Only exactly one matching frequency copies its name, days, times and
                        // memo; zero or several matches leave those fields as they are.
                        gmFrequency.Fill("FREQUENCY_ID = :1", htAdvice.FrequencyCode);
                        if (gmFrequency.Count == 1)
                        {
                            htAdvice.FrequencyName = gmFrequency.FrequencyName;
                            htAdvice.Days = gmFrequency.Days;
                            htAdvice.Times = gmFrequency.Times;
                            htAdvice.FrequencyMemo = gmFrequency.Memo;
                        }

                        // 处置项目医嘱
                        // 药品医嘱
                        // 草药
                        if (htAdvice.PharmType == "100304")
                        {
                            // The scalar subqueries add the type name and swatch name columns that
                            // AdviceTypeName and SwatchName read below.
                            gmAdvice.Query(
                                @"select ga.*,
                                   (select name from gm_code where code = ga.advice_type_code) advice_type_name,
                                   (select swatch_name from gm_swatch_type where swatch_code = ga.swatch_code) swatch_name
                              from Gm_Advice ga
                            where ga.advice_id = :1",
                            htAdvice.GmAdviceId);

                            if (gmAdvice.Count == 1)
                            {
                                htAdvice.AdviceTypeCode = gmAdvice.AdviceTypeCode;
                                htAdvice.AdviceTypeName = gmAdvice.AdviceTypeName;

                                // Type 901004 copies the swatch code and name both into their own
                                // fields and into Public1 and Public2.
                                if (gmAdvice.AdviceTypeCode == "901004")
                                {
                                    htAdvice.Public1 = htAdvice.SwatchCode = gmAdvice.SwatchCode;
                                    htAdvice.Public2 = htAdvice.SwatchName = gmAdvice.SwatchName;
                                }
                                // The anaesthesia values come from PUBLIC2 and PUBLIC3 of the
                                // returned row, the columns PackPathwayAdvice fills for this type.
                                // The row is then marked as the main operation in StandingFlag2
                                // and Public3.
                                if (gmAdvice.AdviceTypeCode == "901007")
                                {
                                    htAdvice.Public1 = htAdvice.AnaesthesiaCode = r["PUBLIC2"].ToString();
                                    htAdvice.AnaesthesiaName = r["PUBLIC3"].ToString();

                                    htAdvice.Public3 = htAdvice.StandingFlag2 = ((int)MainOperation.Main).ToString();
                                    htAdvice.MainOperation = MainOperation.Main.ToCnString();
                                }
                                // Each successful lookup branch ends in continue, so the warning
                                // below runs only when no table matched exactly once.
                                continue;
                            }
                        }
                        else
                        {
                            gmPharm.Fill("PHARM_ID = :1", htAdvice.GmAdviceId);
                            if (gmPharm.Count == 1)
                            {
                                htAdvice.AdviceTypeCode = gmPharm.AdviceTypeCode;
                                // Type codes other than these two leave AdviceTypeName unset.
                                if (gmPharm.AdviceTypeCode == "901001") htAdvice.AdviceTypeName = "西药";
                                else if (gmPharm.AdviceTypeCode == "901003") htAdvice.AdviceTypeName = "中成药";

                                htAdvice.Public1 = htAdvice.PharmType;
                                htAdvice.Public2 = htAdvice.PharmTypeName;
                                // The amount and its unit from the library row are kept only in
                                // Public3 and Public4.
                                htAdvice.Public3 = r["AMOUNT"].ToString();
                                htAdvice.Public4 = r["AMOUNT_UNIT"].ToString();
                                continue;
                            }
                            else
                            {
                                // The herbal table is consulted only when the pharmacy lookup did
                                // not give exactly one row.
                                gmHerbal.Fill("HERBAL_ID = :1", htAdvice.GmAdviceId);
                                if (gmHerbal.Count == 1)
                                {
                                    htAdvice.AdviceTypeCode = gmHerbal.AdviceTypeCode;
                                    htAdvice.AdviceTypeName = "草药";
                                    htAdvice.Public1 = htAdvice.PharmType;
                                    htAdvice.Public2 = htAdvice.PharmTypeName;
                                    continue;
                                }
                            }
                        }
                        // One unmatched row discards the whole result, including rows already
                        // built, and the caller gets null after the warning.
                        Message.ShowWarning("没有找到对应的医嘱，请先同步！");
                        return null;
                    }
                }
                else
                {
                    // A DataSet with no tables returns null without any message.
                    return null;
                }
            }
            return htAdvice;
        }

        /// <summary>
        /// 医嘱保存
        /// </summary>
        /// <param name="hisUserID"></param>
        /// <param name="hmPatient"></param>
        /// <param name="requestType"></param>
        /// <param name="htAdvice"></param>
        /// <returns></returns>
        public static int SaveClinicalPathway(string hisUserID, HmPatient hmPatient, string requestType, HtAdvice htAdvice)
        {
            MethodInfo SaveClinicalPathwayMI = pathwayAccess.GetMethod("SaveClinicalPathway");
            // Patient and advice are both packed here, so the library receives the renamed advice
            // columns; a non-int result is reported as 0.
            object objRet = SaveClinicalPathwayMI.Invoke(null, new object[] { hisUserID, PackPathwayPatient(hmPatient), requestType, PackPathwayAdvice(htAdvice) });
            if (objRet is int)
                return (int)objRet;
            return 0;
        }

        /// <summary>
        /// 发起临床路径变异分析
        /// </summary>
        /// <param name="hisUserID"></param>
        /// <param name="hmPatient"></param>
        /// <returns></returns>
        public static bool RequestVariationAnalyze(string hisUserID, HmPatient hmPatient)
        {
            MethodInfo RequestVariationAnalyzeMI = pathwayAccess.GetMethod("RequestVariationAnalyze");
            object objRet = RequestVariationAnalyzeMI.Invoke(null, new object[] { hisUserID, PackPathwayPatient(hmPatient) });
            // Here the success code is 0, not 1 as in RequestLeaveClinicalPathway; any other value
            // or type gives false.
            if (objRet is int && (int)objRet == 0)
                return true;
            return false;
        }

        /// <summary>
        /// 临床路径类型
        /// </summary>
        public enum PathwayType : int
        {
            Advice = 1300001,
            Fee = 1300002,
            Nonadvice = 1300003,
        }
    }
}
