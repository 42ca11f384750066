// Stand-in for SqlCommand: rewrites the T-SQL batch into SQLite (TSqlRewriter) and runs it on Mono.Data.Sqlite.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlServerConnection _connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        /// <summary>
        /// Stored but never read: every command runs as text, so StoredProcedure does not call a
        /// procedure the way SqlCommand would.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlServerConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _inner.Transaction;
            set => _inner.Transaction = (SqliteTransaction)value;
        }

        public override void Cancel() => _inner.Cancel();

        /// <summary>
        /// Does nothing, unlike SqlCommand, which prepares the statement on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override int ExecuteNonQuery() => Rewritten().ExecuteNonQuery();

        public override object ExecuteScalar() => Rewritten().ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Rewritten().ExecuteReader(behavior);

        private SqliteCommand Rewritten()
        {
            _inner.Connection = _connection.Inner;
            _inner.CommandText = TSqlRewriter.Rewrite(CommandText, IsTrue);
            return _inner;
        }

        // Evaluates the condition of an IF on the database, with the command's parameters.
        private bool IsTrue(string condition)
        {
            using (var command = _connection.Inner.CreateCommand())
            {
                command.Transaction = _inner.Transaction;
                command.CommandText = "SELECT CASE WHEN " + condition + " THEN 1 ELSE 0 END";
                foreach (SqliteParameter parameter in _inner.Parameters)
                {
                    command.Parameters.Add(parameter.Clone());
                }
                return (long)command.ExecuteScalar() == 1;
            }
        }
    }
}
