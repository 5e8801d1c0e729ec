/*
 * Wraps an inpatient advice entity behind a row cursor that exposes one advice row's drug fields
 * as strings. The indexer only stores the requested row in currentRowHandle and returns the same
 * object, so callers read a row as obj[i].CommonName, and each field getter reads HtAdvice at that
 * stored index. The cursor is shared by everything holding one instance, and the indexer does not
 * check the index, so a bad one surfaces only when a getter reads the row. Dispose releases the
 * held entity through the private setter.
 */
using System;

using ValvoDex.HiS.DE;
using ValvoDex.HiS.Inhos.DE;


namespace ValvoDex.HiS.Extend
{
    public class MatchTabuAdviceInhos : IDisposable
    {
        private ValvoDex.HiS.Inhos.DE.HtAdvice _htAdvice;

        /// <summary>
        /// 构建药品明细对象,当前实体长度不应该为零
        /// </summary>
        /// <param name="htAdvice"></param>
        public MatchTabuAdviceInhos(ValvoDex.HiS.Inhos.DE.HtAdvice htAdvice)
        {
            // A null or empty entity is not kept; the field stays null and the HtAdvice getter
            // later supplies an empty entity, so RowCount reads 0.
            if (!ReferenceEquals(htAdvice, null) && htAdvice.Count > 0)
            {
                this._htAdvice = htAdvice.Copy() as ValvoDex.HiS.Inhos.DE.HtAdvice;
            }
        }
        /// <summary>
        /// 药品的实体
        /// </summary>
        public ValvoDex.HiS.Inhos.DE.HtAdvice HtAdvice
        {
            get
            {
                // Creating the entity on first read means the getters never see null, even after
                // Dispose has cleared the field.
                if (ReferenceEquals(_htAdvice, null))
                    _htAdvice = new ValvoDex.HiS.Inhos.DE.HtAdvice();
                return _htAdvice;
            }
            private set
            {
                // The old entity is disposed only when a different value is assigned, so assigning
                // the same instance again leaves it intact.
                if (!ReferenceEquals(_htAdvice, value))
                {
                    if (!ReferenceEquals(_htAdvice, null))
                        _htAdvice.Dispose();
                    _htAdvice = value;
                }
            }
        }

        /// <summary>
        /// 返回一个对象，此属性可以指定索引以引用可用的药品明细数据
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns></returns>
        public MatchTabuAdviceInhos this[int i]
        {
            get
            {
                // No range check: any int is stored, and an out-of-range value fails later when a
                // field getter indexes HtAdvice.
                currentRowHandle = i;
                return this;
            }
        }

        /// <summary>
        /// 当前索引行
        /// </summary>
        public int CurrentRowHandle
        {
            get
            {
                return currentRowHandle;
            }
            private set
            {
                currentRowHandle = value;
            }
        }

        /// <summary>
        /// 取得药品明细总行数
        /// </summary>
        public int RowCount
        {
            get
            {
                return HtAdvice.Count;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细组号
        /// </summary>
        public string GroupIndex
        {
            get
            {
                return HtAdvice[CurrentRowHandle].GroupIndex;
            }
        }

        /// <summary>
        /// 当前索引的药品通用名
        /// </summary>
        public string CommonName
        {
            get
            {
                return HtAdvice[CurrentRowHandle].CommonName;
            }
        }

        /// <summary>
        /// 当前索引的药品ID
        /// </summary>
        public string PharmId
        {
            get
            {
                return HtAdvice[CurrentRowHandle].GmAdviceId;
            }
        }

        /// <summary>
        /// 当前索引的药品商品名
        /// </summary>
        public string PharmName
        {
            get
            {
                return HtAdvice[CurrentRowHandle].AdviceName;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的每次剂量
        /// </summary>
        public string Dosage
        {
            get
            {
                return HtAdvice[CurrentRowHandle].Dosage;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的用药次数
        /// </summary>
        public string FrequencyId
        {
            get
            {
                return HtAdvice[CurrentRowHandle].FrequencyCode;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的执行次数
        /// </summary>
        public string Times
        {
            get
            {
                return HtAdvice[CurrentRowHandle].Times;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的剂量单位
        /// </summary>
        public string InhosUnit
        {
            get
            {
                return HtAdvice[CurrentRowHandle].InhosUnit;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的给药途径
        /// </summary>
        public string UsageId
        {
            get
            {
                return HtAdvice[CurrentRowHandle].UsageCode;
            }
        }

        /// <summary>
        /// 用药起始时间
        /// </summary>
        public string BeginDate
        {
            get
            {
                // Returns the current time at each read, not a value from the current row, so two
                // reads can differ.
                return System.DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的用药停止时间
        /// </summary>
        public string EndTime
        {
            get
            {
                // Always empty, whatever row is current.
                return "";
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的开嘱时间(非入库时间ListDate)
        /// </summary>
        public string ListDate
        {
            get
            {
                return HtAdvice[CurrentRowHandle].ListDate;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的长期临时标志
        /// </summary>
        public string StandingFlag
        {
            get
            {
                return HtAdvice[CurrentRowHandle].StandingFlag;
            }
        }

        /// <summary>
        /// 当前索引的药品医嘱明细的药品剂量单位DosageUnit，不是inhosUnit
        /// </summary>
        public string DosageUnit
        {
            get
            {
                return HtAdvice[CurrentRowHandle].DosageUnit;
            }
        }

        /// <summary>
        /// 指定行的数据状态
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns></returns>
        public System.Data.DataRowState GetState(int i)
        {
            // Unlike the indexer, this checks the index and throws for anything outside 0 to
            // Count-1.
            if (!(i >= 0 && i < HtAdvice.Count))
                throw new ArgumentOutOfRangeException("不合法索引行");

            // RowState comes from the entity's table, so it reflects whether the row was added,
            // modified, deleted or left unchanged.
            return HtAdvice.EntitySet.Rows[i].RowState;
        }


        /// <summary>
        /// Starts at 0, so getters read the first row until the indexer moves the cursor.
        /// </summary>
        private int currentRowHandle = 0;



        #region IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Goes through the private setter, which disposes the held entity; a later read of
            // HtAdvice creates a new empty one.
            this.HtAdvice = null;
        }

        #endregion
    }
}
