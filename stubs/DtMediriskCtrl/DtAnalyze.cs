// Stand-in for the vendor's medical-risk analysis control (COM ProgID "DtMediriskCtrl.DtAnalyze"), outside
// code that cannot be had here; Mono has no COM. The program hands an instance to
// MedicalRiskAnalysis.AxDtAnalysis, as the COM registry would on Windows. It analyses nothing: it records
// each call that MedicalRiskAnalysis makes, with its arguments, in Calls.
using System;
using System.Collections.Generic;

namespace DtMediriskCtrl
{
    public class DtAnalyze
    {
        /// <summary>
        /// Each call: the method's name and its arguments, in order.
        /// </summary>
        public readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();

        public void UserLogon(string userCode)
        {
            Calls.Add(Tuple.Create("UserLogon", new object[] { userCode }));
        }

        public void UserExit()
        {
            Calls.Add(Tuple.Create("UserExit", new object[0]));
        }

        public void DrugAnalyze(short analysisType, string arg1, string diagnoses, string arg3, string patient, string prescriptions,
            string arg6, string arg7, string arg8)
        {
            Calls.Add(Tuple.Create("DrugAnalyze", new object[] { analysisType, arg1, diagnoses, arg3, patient, prescriptions, arg6, arg7, arg8 }));
        }

        public void SetCurrectPatient(string inhosNo)
        {
            Calls.Add(Tuple.Create("SetCurrectPatient", new object[] { inhosNo }));
        }

        public void DrugStoping(string inhosNo, string stopTime, string prescriptions)
        {
            Calls.Add(Tuple.Create("DrugStoping", new object[] { inhosNo, stopTime, prescriptions }));
        }
    }
}
