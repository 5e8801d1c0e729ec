/*
 * Reads system parameters. The id indexer hides the base row indexer, so on GmParams an int index
 * is a parameter id and not a row number.
 */
using ValvoDex.ORM;

namespace ValvoDex.HiS
{
    /// <summary>
    /// 系统参数 GM_PARAMETER
    /// </summary>
    public class GmParams : Entity<GmParams>
    {
        public GmParams() : base("GM_PARAMETER") { }

        /// <summary>
        /// 按参数ID取参数
        /// </summary>
        public new GmParams this[int id]
        {
            get
            {
                // Every access runs the query again and replaces the earlier rows; an unknown id
                // leaves no rows, so Value is empty.
                Fill("ID = :1", id.ToString());
                return this;
            }
        }

        public string Value { get { return Get("VALUE"); } }
    }
}
