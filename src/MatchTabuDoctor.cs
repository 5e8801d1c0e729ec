/*
 * Holds a doctor's code and name, given once to the constructor and exposed through read-only
 * properties, with no checks on either value.
 */
using ValvoDex.HiS.Inhos.DE;
using ValvoDex.HiS.DE;

namespace ValvoDex.HiS.Extend
{
    /// <summary>
    /// 用于由医生构建MatchTabuDoctorBC所需参数
    /// </summary>
    public class MatchTabuDoctor
    {
        /// <summary>
        /// 实例化类
        /// </summary>
        /// <param name="doctorCode">医生工号</param>
        /// <param name="doctorName">医生姓名</param>
        public MatchTabuDoctor(string doctorCode, string doctorName)
        {
            _doctorCode = doctorCode;
            _doctorName = doctorName;
        }

        /// <summary>
        /// 医生工号
        /// </summary>
        public string DoctorCode
        {
            get
            {
                return _doctorCode;
            }
        }

        /// <summary>
        /// 医生姓名
        /// </summary>
        public string DoctorName
        {
            get
            {
                return _doctorName;
            }
        }

        /// <summary>
        /// Neither field is assigned anywhere but the constructor, so an instance does not change
        /// after creation.
        /// </summary>
        private string _doctorCode;
        private string _doctorName;
    }
}
