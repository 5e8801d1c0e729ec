/*
 * A thin data layer over SQLite. Database.Query opens a connection from the HiS connection string
 * on every call, binds the positional parameters :1, :2 and so on, and returns a detached
 * DataTable. Entity<T> keeps one such table per instance plus a current-row index. Fill and Query
 * replace the table, Get and Set read and write the row at Position, and the indexer moves
 * Position and returns the entity. EnumRemarkAttribute tags enum fields with display text that
 * Utils looks up.
 */
using System;
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;

namespace ValvoDex.ORM
{
    /// <summary>
    /// 枚举成员的说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumRemarkAttribute : Attribute
    {
        public EnumRemarkAttribute(string remark)
        {
            Remark = remark;
        }

        public string Remark { get; private set; }
    }

    /// <summary>
    /// 数据库访问，连接串取自应用程序配置文件的 connectionStrings 中名为 HiS 的一项
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// 执行SQL，values 依次绑定到 :1、:2 …
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (SqliteConnection connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["HiS"].ConnectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Value i binds to ":" + (i + 1), so Query(sql, "100", "P1") sets :1 to "100"
                    // and :2 to "P1".
                    command.Parameters.AddWithValue(":" + (i + 1), values[i]);
                }
                // The adapter opens and closes the connection itself, and the filled table stays
                // usable after the using blocks dispose the connection and command.
                new SqliteDataAdapter(command).Fill(table);
            }
            return table;
        }
    }

    /// <summary>
    /// 实体：EntitySet 保存表中的行，属性读写当前行（Position）的列
    /// </summary>
    public abstract class Entity<T> : IDisposable where T : Entity<T>
    {
        private readonly string tableName;
        private DataTable entitySet;
        private int position;

        protected Entity(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>
        /// 实体数据；新实体没有行，但有表的全部列
        /// </summary>
        public DataTable EntitySet
        {
            get
            {
                // The WHERE 1 = 0 query returns the table's columns with no rows, so Add and Set
                // on a new entity have columns to write to; it costs one query on first use.
                if (entitySet == null)
                    entitySet = Database.Query("SELECT * FROM " + tableName + " WHERE 1 = 0");
                return entitySet;
            }
        }

        public int Count
        {
            get { return EntitySet.Rows.Count; }
        }

        /// <summary>
        /// 当前行
        /// </summary>
        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// 指定当前行并返回实体本身
        /// </summary>
        public T this[int i]
        {
            get
            {
                // There is no range check: with an out-of-range i, Get returns empty strings, and
                // Set throws from Rows[Position] unless the entity has no rows.
                Position = i;
                return (T)this;
            }
        }

        /// <summary>
        /// 新增一行并设为当前行
        /// </summary>
        public void Add()
        {
            EntitySet.Rows.Add(EntitySet.NewRow());
            Position = Count - 1;
        }

        /// <summary>
        /// 复制实体及其数据
        /// </summary>
        public T Copy()
        {
            // MemberwiseClone copies tableName and position; the table is then replaced with a
            // DataTable.Copy, so edits to the copy never reach the original's rows.
            T copy = (T)MemberwiseClone();
            copy.entitySet = EntitySet.Copy();
            return copy;
        }

        /// <summary>
        /// 执行查询，结果替换实体数据
        /// </summary>
        public void Query(string sql, params object[] values)
        {
            // The old table is released first; if the new query throws, entitySet stays null and
            // the next EntitySet access builds an empty table again.
            Dispose();
            entitySet = Database.Query(sql, values);
            // Position 0 is the first row, or no valid row when the result is empty.
            Position = 0;
        }

        /// <summary>
        /// 按条件查询本表
        /// </summary>
        public void Fill(string where, params object[] values)
        {
            // The condition text is placed after WHERE as written, so it may also hold ORDER BY;
            // the values are bound as parameters.
            Query("SELECT * FROM " + tableName + " WHERE " + where, values);
        }

        /// <summary>
        /// 读取当前行的列，没有当前行时为空串
        /// </summary>
        protected string Get(string column)
        {
            // Negative and past-the-end positions, including any position on an empty entity, read
            // as "" without touching the rows.
            if (Position < 0 || Position >= Count)
                return string.Empty;
            // A NULL column gives DBNull, whose ToString is "".
            return EntitySet.Rows[Position][column].ToString();
        }

        /// <summary>
        /// 写入当前行的列，实体没有行时先新增一行
        /// </summary>
        protected void Set(string column, string value)
        {
            // Only an empty entity gets a row added here; once rows exist, a second record needs
            // an explicit Add.
            if (Count == 0)
                Add();
            EntitySet.Rows[Position][column] = value;
        }

        public void Dispose()
        {
            // Dispose can run more than once, and the entity stays usable afterwards because
            // EntitySet builds a new empty table.
            if (entitySet != null)
            {
                entitySet.Dispose();
                entitySet = null;
            }
        }
    }
}
