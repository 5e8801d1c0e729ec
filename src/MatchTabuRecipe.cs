/*
 * Wraps a copy of a prescription DataTable behind a row cursor and exposes columns of the current
 * row as strings. The constructor rejects a null or empty table, copies it, sets the cursor to the
 * first row and fixes the prescription type string from the RecipeType value. The indexer moves
 * the shared cursor and returns the same object, so reads look like obj[i].PharmName. Each getter
 * reads one named column of the row at CurrentRowIndex. Dispose disposes the held table.
 */
using System;
using System.Data;

namespace ValvoDex.HiS.Extend
{
    public class MatchTabuRecipe : IDisposable
    {
        private DataTable _recipeDataTable;
        private int _currentRowIndex;
        private string _recipeType;

        /// <summary>
        /// 实例化类
        /// </summary>
        /// <param name="dtRecipe">处方数据数据表</param>
        /// <param name="rt">处方类型</param>
        public MatchTabuRecipe(DataTable dtRecipe, RecipeType rt)
        {
            if (ReferenceEquals(dtRecipe, null))
                throw new ArgumentNullException("dtRecipe");
            if (dtRecipe.Rows.Count == 0)
                throw new ArgumentException("数据表无数据", "dtRecipe");

            // DataTable.Copy duplicates structure and data, so disposing this object or editing
            // its table leaves dtRecipe as it was.
            _recipeDataTable = dtRecipe.Copy();
            _currentRowIndex = 0;
            _recipeType = GetRecipeTypeString(rt);
        }

        /// <summary>
        /// 返回一个对象，此属性可以指定索引以引用可用的处方明细数据
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns></returns>
        public MatchTabuRecipe this[int i]
        {
            get
            {
                // No range check here; an index outside the table throws IndexOutOfRangeException
                // when a getter reads the row collection.
                _currentRowIndex = i;
                return this;
            }
        }

        /// <summary>
        /// The public setter skips the constructor's null and empty checks and does not reset
        /// CurrentRowIndex, so the index must still fit a replacement table.
        /// </summary>
        public DataTable RecipeDataTable
        {
            get
            {
                return _recipeDataTable;
            }
            set
            {
                _recipeDataTable = value;
            }

        }

        /// <summary>
        /// 当前索引行
        /// </summary>
        public int CurrentRowIndex
        {
            get
            {
                return _currentRowIndex;
            }
            // Lets callers move the cursor without the indexer, again without any range check.
            set
            {
                _currentRowIndex = value;
            }
        }

        /// <summary>
        /// 取得处方明细总行数
        /// </summary>
        public int RowCount
        {
            get
            {
                return RecipeDataTable.Rows.Count;
            }
        }

        /// <summary>
        /// 当前索引的处方ID
        /// </summary>
        public string RecipeId
        {
            get
            {
                // In this and the following getters, a column name absent from the table throws
                // ArgumentException, and a DBNull value reads as an empty string.
                return RecipeDataTable.Rows[CurrentRowIndex]["RECIPE_ID"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方日期
        /// </summary>
        public string RecipeDate
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["LIST_TIME"].ToString();
            }
        }

        /// <summary>
        /// 当前处方的类型(mz为门诊处方,zy为住院处方)
        /// </summary>
        public string RecipeType
        {
            get
            {
                // Set once in the constructor, so it is the same whatever row is current.
                return _recipeType;
            }
        }

        /// <summary>
        /// 当前索引的处方明细医嘱类型
        /// </summary>
        public string AdviceTypeCode
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["ADVICE_TYPE_CODE"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细组号
        /// </summary>
        public string GroupIndex
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["GROUP_INDEX"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细通用名
        /// </summary>
        public string CommonName
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["COMMON_NAME"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细诊疗ID
        /// </summary>
        public string CtAdviceID
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["CT_ADVICE_ID"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细药品ID
        /// </summary>
        public string PharmId
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["GM_ADVICE_ID"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细药品名称
        /// </summary>
        public string PharmName
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["ADVICE_NAME"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的每次剂量
        /// </summary>
        public string Dosage
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["DOSAGE"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的用药次数
        /// </summary>
        public string FrequencyId
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["FREQUENCY_ID"].ToString();
            }
        }
        /// <summary>
        /// 取得频率名称
        /// </summary>
        public string FrequencyName
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["FREQUENCY_NAME"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的用药周期
        /// </summary>
        public string ExeDays
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["EXE_DAYS"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的剂量单位
        /// </summary>
        public string DosageUnit
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["DOSAGE_UNIT"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的给药途径
        /// </summary>
        public string UsageName
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["USAGE_NAME"].ToString();
            }
        }

        /// <summary>
        /// 当前索引的处方明细的给药途径
        /// </summary>
        public string UsageId
        {
            get
            {
                return RecipeDataTable.Rows[CurrentRowIndex]["USAGE_ID"].ToString();
            }
        }

        /// <summary>
        /// 指定行的数据状态
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns></returns>
        public DataRowState GetState(int i)
        {
            // Unlike the indexer, this checks the index and throws for anything outside 0 to
            // Rows.Count-1.
            if (!(i >= 0 && i < RecipeDataTable.Rows.Count))
                throw new ArgumentOutOfRangeException("不合法索引行");

            return RecipeDataTable.Rows[i].RowState;
        }


        /// <summary>
        /// 根据RecipeType返回相应的类别
        /// </summary>
        /// <param name="rt"></param>
        /// <returns></returns>
        private string GetRecipeTypeString(RecipeType rt)
        {
            // OutPatient gives "mz", InHospital gives "zy", and any other integer cast to
            // RecipeType gives string.Empty.
            switch (rt)
            {
                case ValvoDex.HiS.Extend.RecipeType.OutPatient:
                    return "mz";
                case ValvoDex.HiS.Extend.RecipeType.InHospital:
                    return "zy";
                default:
                    return string.Empty;
            }
        }

        #region IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // The null check matters because the public setter can store null; only the held copy
            // is disposed, not the caller's original table.
            if (!ReferenceEquals(RecipeDataTable, null))
            {
                RecipeDataTable.Dispose();
            }

        }

        #endregion
    }
}
