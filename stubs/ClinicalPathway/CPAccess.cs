// Stand-in for ValvoDex.ClinicalPathway.dll, the interface of the clinical-pathway system, another program
// that cannot be had here. PathwayDoctor loads it from the program's folder and calls these static methods
// by reflection. It keeps, in memory, which patients are on a pathway and the orders last saved for each.
using System;
using System.Collections.Generic;
using System.Data;

namespace ValvoDex.ClinicalPathway
{
    public static class CPAccess
    {
        private static readonly Dictionary<string, string> pathways = new Dictionary<string, string>();
        private static readonly Dictionary<string, DataTable> orders = new Dictionary<string, DataTable>();
        private static int lastPathwayId;

        private static string PatientId(DataSet patient)
        {
            return patient.Tables[0].Rows[0]["HIS_PATIENT_ID"].ToString();
        }

        /// <summary>
        /// The id of the patient's pathway, or "" for a patient on none.
        /// </summary>
        public static string RequestClinicalPathwayPatient(string hisUserId, DataSet patient)
        {
            string pathwayId;
            return pathways.TryGetValue(PatientId(patient), out pathwayId) ? pathwayId : string.Empty;
        }

        /// <summary>
        /// Puts a patient with a main diagnosis on a pathway and returns its id, else "".
        /// </summary>
        public static string RequestEnterClinicalPathway(string hisUserId, DataSet patient, DataSet diagnose)
        {
            if (diagnose.Tables[0].Select("MAIN_FLAG = '1'").Length == 0)
                return string.Empty;
            string pathwayId = (++lastPathwayId).ToString();
            pathways[PatientId(patient)] = pathwayId;
            return pathwayId;
        }

        /// <summary>
        /// Takes a patient on a pathway off it and returns 1, else 0.
        /// </summary>
        public static int RequestLeaveClinicalPathway(string hisUserId, DataSet patient, bool confirm)
        {
            return pathways.Remove(PatientId(patient)) ? 1 : 0;
        }

        /// <summary>
        /// Keeps the orders and returns their number.
        /// </summary>
        public static int SaveClinicalPathway(string hisUserId, DataSet patient, string requestType, DataSet advice)
        {
            orders[PatientId(patient)] = advice.Tables[0].Copy();
            return advice.Tables[0].Rows.Count;
        }

        /// <summary>
        /// The orders last saved, with the days from today to each order's PRE_START_TIME (0 where none is set);
        /// a data set with no table for a patient with none.
        /// </summary>
        public static DataSet RequestClinicalPathwayInfo(string hisUserId, DataSet patient, string requestType)
        {
            DataSet result = new DataSet();
            DataTable saved;
            if (!orders.TryGetValue(PatientId(patient), out saved))
                return result;
            DataTable planned = saved.Copy();
            planned.Columns.Add("DELAY_DAYS");
            foreach (DataRow row in planned.Rows)
            {
                string preStartTime = row["PRE_START_TIME"].ToString();
                row["DELAY_DAYS"] = preStartTime == string.Empty ? 0 : (DateTime.Parse(preStartTime).Date - DateTime.Today).Days;
            }
            result.Tables.Add(planned);
            return result;
        }

        /// <summary>
        /// 0 for a patient on a pathway, else -1.
        /// </summary>
        public static int RequestVariationAnalyze(string hisUserId, DataSet patient)
        {
            return pathways.ContainsKey(PatientId(patient)) ? 0 : -1;
        }
    }
}
