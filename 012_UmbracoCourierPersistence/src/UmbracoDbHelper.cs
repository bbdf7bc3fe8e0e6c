using System;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Umbraco.Core;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Migrations.Initial;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Umbraco.Courier.Persistence
{
    /// <summary>
    /// Contains methods used to help with calling Umbraco methods against different versions of Umbraco.
    /// </summary>
    internal class UmbracoDbHelper
    {
        /// <summary>
        /// Looked up by name because the type is internal to the assembly that defines
        /// UmbracoDatabase. If that name changes, GetDatabaseInstance fails for 7.3.0 and later.
        /// </summary>
        private const string UmbracoLoggerTypeName = "Umbraco.Core.Logging.Logger";

        /// <summary>
        /// Creates an instance of a SqlCe version of the Umbraco database.
        /// </summary>
        /// <param name="connectionString">A connection string.</param>
        internal static void CreateSqlCeDatabase(string connectionString)
        {
            // The engine is disposed as soon as the file exists. No connection is kept open here.
            using (var engine = new SqlCeEngine(connectionString))
            {
                // This only creates an empty database file. The schema is created separately by
                // GetDatabaseInstance.
                engine.CreateDatabase();
            }
        }

        /// <summary>
        /// Creates an instance of an Umbraco database.
        /// </summary>
        /// <param name="connectionString">A connection string.</param>
        /// <param name="providerName">The name of the provider.</param>
        /// <param name="syntaxProvider">The syntax provider.</param>
        /// <param name="umbracoVersion">The version of Umbraco to construct for.</param>
        /// <returns>An umbraco database.</returns>
        internal static UmbracoDatabase GetDatabaseInstance(string connectionString, string providerName, object syntaxProvider, Version umbracoVersion)
        {
            // The branch below depends on the umbracoVersion argument, not on
            // UmbracoCompatibilityHelper.CurrentUmbracoVersion. Callers can therefore build a
            // schema for a version other than the running one.
            if (umbracoVersion == null) throw new ArgumentNullException("umbracoVersion");
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("Value cannot be null or whitespace.", "connectionString");
            if (string.IsNullOrWhiteSpace(providerName)) throw new ArgumentException("Value cannot be null or whitespace.", "providerName");

            // Before 7.3.0 the public two-argument constructor and CreateDatabaseSchema are used
            // directly, and syntaxProvider is ignored.
            if (umbracoVersion < UmbracoCompatibilityHelper.VersionSevenThreeZero)
            {
                var oldDb = new UmbracoDatabase(connectionString, providerName);
                oldDb.CreateDatabaseSchema(false);
                return oldDb;
            }
            //this is constructing the new UmbracoDatabase
            // the first parameter is a Umbraco.Core.Logging.Logger object
            // we have to access it via reflection as it is internal

            //here is our argument for the type: Umbraco.Core.Logging.Logger
            var logger = typeof (UmbracoDatabase).Assembly.GetType(UmbracoLoggerTypeName);
            // Assembly.GetType returns null for a missing name rather than throwing, so the check
            // is needed here.
            if (logger == null) throw new NullReferenceException("Could not get type: " + UmbracoLoggerTypeName);

            //now get our ctor with the correct args
            var ctor = logger.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] {}, null);
            if (ctor == null) throw new NullReferenceException("Could not get ctor for " + UmbracoLoggerTypeName);

            //now create our resolved object
            var loggerInstance = ctor.Invoke(null);
            if (loggerInstance == null) throw new NullReferenceException("Could not create instance of " + UmbracoLoggerTypeName);

            //now pass it into below ctor:
            var ctor2 = typeof(UmbracoDatabase).GetConstructor(new[] { typeof(string), typeof(string), logger });
            if (ctor2 == null) throw new NullReferenceException("Could not get ctor for " + typeof(UmbracoDatabase));

            //get the instance
            var instance = ctor2.Invoke(new[] { connectionString, providerName, loggerInstance }) as UmbracoDatabase;
            if (instance == null) throw new NullReferenceException("Could not create instance of " + typeof(UmbracoDatabase));

            //do the equiv of instance.CreateDatabaseSchema(); 
            var m = typeof (DatabaseSchemaCreation);
            // The arguments are positional and must stay in this order: database, logger, syntax
            // provider. NonPublic is included so that a non-public constructor can still be bound.
            var ctorInstance = Activator.CreateInstance(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, new object[] {instance, loggerInstance, syntaxProvider}, null);
            if (ctorInstance == null) throw new NullReferenceException("Could not create instance of " + typeof(DatabaseSchemaCreation));
            // With no binding flags this finds only a public method of that name. Overloads of
            // that name would make this call throw AmbiguousMatchException.
            MethodInfo method = m.GetMethod("InitializeDatabaseSchema");
            if (method == null) throw new NullReferenceException("Could not find method InitializeDatabaseSchema on " + m);
            // Exceptions thrown inside schema creation arrive wrapped in
            // TargetInvocationException.
            method.Invoke(ctorInstance, null);
            return instance;
        }

        /// <summary>
        /// Creates an instance of a SqlCe SQL syntax provider.
        /// </summary>
        internal static ISqlSyntaxProvider LoadSqlCeSyntaxProvider()
        {
            // SqlSyntaxContext is process-wide. Whichever Load method runs last decides the
            // dialect for every later caller.
            var syntaxProvider = new SqlCeSyntaxProvider();
            //Ensures SqlSyntaxContext is configured for current provider to cater for scenario where
            //Courier is used in an appdomain that hasn't been configured for Umbraco
            SqlSyntaxContext.SqlSyntaxProvider = syntaxProvider;
            return syntaxProvider;
        }

        /// <summary>
        /// Creates an instance of a Sql Server SQL syntax provider.
        /// </summary>
        internal static ISqlSyntaxProvider LoadSqlServerSyntaxProvider()
        {
            var syntaxProvider = new SqlServerSyntaxProvider();
            //Ensures SqlSyntaxContext is configured for current provider to cater for scenario where
            //Courier is used in an appdomain that hasn't been configured for Umbraco
            SqlSyntaxContext.SqlSyntaxProvider = syntaxProvider;
            return syntaxProvider;
        }
    }
}
