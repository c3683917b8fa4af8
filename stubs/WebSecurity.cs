// Stand-in for WebMatrix.WebData's WebSecurity, which no registry here serves: the signed-in user is
// the request's identity (the forms ticket); its id is read from the membership table named at start-up.
using System;
using System.Configuration;
using System.Data.Common;
using System.Web;

namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        static DbProviderFactory factory;
        static string connectionString, userTableName, userIdColumn, userNameColumn;

        /// <summary>
        /// autoCreateTables is ignored here, so no tables are ever created, unlike WebMatrix's
        /// WebSecurity, which creates the user table when it is true.
        /// </summary>
        public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn, string userNameColumn, bool autoCreateTables)
        {
            var connection = ConfigurationManager.ConnectionStrings[connectionStringName];
            factory = DbProviderFactories.GetFactory(connection.ProviderName);
            connectionString = connection.ConnectionString;
            WebSecurity.userTableName = userTableName;
            WebSecurity.userIdColumn = userIdColumn;
            WebSecurity.userNameColumn = userNameColumn;
        }

        public static bool IsAuthenticated
        {
            get { return HttpContext.Current != null && HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated; }
        }

        public static string CurrentUserName
        {
            get { return IsAuthenticated ? HttpContext.Current.User.Identity.Name : string.Empty; }
        }

        public static int CurrentUserId
        {
            get
            {
                if (!IsAuthenticated)
                    return -1;
                using (var db = factory.CreateConnection())
                {
                    db.ConnectionString = connectionString;
                    db.Open();
                    var command = db.CreateCommand();
                    command.CommandText = string.Format("select {0} from {1} where {2} = @name", userIdColumn, userTableName, userNameColumn);
                    var name = command.CreateParameter();
                    name.ParameterName = "name";
                    name.Value = CurrentUserName;
                    command.Parameters.Add(name);
                    var id = command.ExecuteScalar();
                    return id == null ? -1 : Convert.ToInt32(id);
                }
            }
        }
    }
}
