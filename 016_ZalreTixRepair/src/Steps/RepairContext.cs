/*
 * Repairs a SQL Server Compact database file by running a list of steps in order and then swapping
 * the rebuilt copy in for the original. Execute checks free disk space and resolves the source
 * connection string and optional password through a StartAppContext. It then hands one shared
 * SqlCeEngine and this context to each step. After the steps finish, it deletes the original file
 * and renames the temp file, named by one GUID shared by every instance, into its place. Each
 * phase raises Changed with a "..." message and then a message with the OK label in lower case,
 * followed by a one-second pause.
 */
#region Using



#region using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlServerCe;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

using DBProtection.Steps;

#endregion

#endregion

namespace ZalreTix.Repair.Steps
{
    class RepairContext : IRepairContext
    {
        #region Members

        /// <summary>
        /// Steps run in the order they were added; Add accepts duplicates and runs them once per
        /// entry.
        /// </summary>
        private readonly List<IStep> steps = new List<IStep>();
        private EventHandler<RepairChangedArgs> changed;

        private string tempConnectionString;
        private string dataBasePath;
        private string oldDataBasePath;
        /// <summary>
        /// These limits feed only TempConnectionString; GetConnectionString formats the
        /// StorageTools constants directly.
        /// </summary>
        private int maxDataBaseSize = StorageTools.MAX_DB_SIZE;
        private int maxTempSize = StorageTools.MAX_TEMP_SIZE;
        private string password;
		private CorruptionLevel corruptLevel;
		private string sourceConnectionString;
		private TimeSpan elapsedTime;

        #endregion

        #region Constructor

        public RepairContext()
        {
            CorruptLevel = CorruptionLevel.Low;
        }
        #endregion

        #region Overrides

        #region IEnumerable<IStep> Members

        public IEnumerator<IStep> GetEnumerator()
        {
            return steps.GetEnumerator();
        }

        #endregion
        
        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #endregion

        #region IRepairContext Members

        public void Add(IStep step)
        {
            steps.Add(step);
        }

        /// <summary>
        /// The drive name is the text before the first volume separator, so "C:\data\x.sdf" gives
        /// "C". A path with no separator, such as a UNC path, keeps the whole path as the name; the
        /// query then matches no disk, and First throws.
        /// </summary>
        private void EvaluateFreeSpace()
        {
			RaiseEvent(LocalizedString.Get("Lbl.FreeSpace", new object[] { "..." }), true);

			string driveName = this.DataBasePath.Split(Path.VolumeSeparatorChar)[0];
			// Backslashes and single quotes are escaped because the name goes inside a quoted WQL
			// string literal.
			string escapedDriveName = driveName.Replace("\\", "\\\\").Replace("'", "\\'");
			System.Management.ManagementObjectCollection moc = new System.Management.ManagementObjectSearcher(new System.Management.SelectQuery(string.Format("SELECT FreeSpace FROM Win32_LogicalDisk WHERE deviceID = '{0}:'", escapedDriveName))).Get();

			System.Management.ManagementBaseObject mbo = moc.Cast<System.Management.ManagementBaseObject>().First();
			long freeSpace = Convert.ToInt64(mbo.Properties["FreeSpace"].Value);

			FileInfo fi = new FileInfo(this.DataBasePath);
			// The drive needs three times the current file size free, so a 200 MB database needs
			// 600 MB. FileInfo.Length throws if the file does not exist.
			long minFreeSpace = fi.Length * 3;

			if (freeSpace < minFreeSpace)
				throw new Exception(LocalizedString.Get("Error.FreeSpaceRequired", new object[] { FileHelper.GetSizeUFDisplay(minFreeSpace), driveName }));

			RaiseEvent(LocalizedString.Get("Lbl.FreeSpace", new object[] { LocalizedString.Get("Button.OK").ToLower() }), true);
			Wait();
		}

		/// <summary>
		/// The order is fixed: the space check and connection lookup must come before the engine is
		/// created. If any step throws, the original file is neither deleted nor replaced, and
		/// ElaspedTime keeps its old value.
		/// </summary>
		public void Execute()
        {
            DateTime startAt = DateTime.Now;

            this.EvaluateFreeSpace();

			this.GetConnectionString();

            using (SqlCeEngine engine = new SqlCeEngine(SourceConnectionString))
            {
                foreach (IStep step in steps)
                {
                    // Engine and Context are assigned just before each step runs, so every step
                    // sees the same engine and this context.
                    step.Engine = engine;
                    step.Context = this;
                    step.Execute();
					Wait();
				}
            }

			// The delete has to come first because File.Move fails when the destination exists. If
			// the move then fails, the original is already gone.
			DeleteCorruptDataBase();
			MoveDataBase();

            ElaspedTime = DateTime.Now.Subtract(startAt);
        }

        /// <summary>
        /// Blocks the calling thread for one second, which adds a second for every phase and every
        /// step.
        /// </summary>
        private static void Wait()
        {
            System.Threading.Thread.Sleep(1000);
        }

		private void DeleteCorruptDataBase()
		{
			RaiseEvent(LocalizedString.Get("Lbl.DeleteTempData", new object[] { "..." }), true);
			File.Delete(this.DataBasePath);
			RaiseEvent(LocalizedString.Get("Lbl.DeleteTempData", new object[] { LocalizedString.Get("Button.OK").ToLower() }), true);
			Wait();
		}

		private void MoveDataBase()
		{
			RaiseEvent(LocalizedString.Get("Lbl.ActivateDataBase"), true);
			// The rebuilt file is expected beside the database under TempDataBaseFileName, the
			// same path that TempConnectionString points to.
			File.Move(Path.Combine(Path.GetDirectoryName(this.DataBasePath), TempDataBaseFileName), this.DataBasePath);
			RaiseEvent(LocalizedString.Get("Lbl.ActivateDataBase", new object[] { LocalizedString.Get("Button.OK").ToLower() }), true);
			Wait();
		}

		private void GetConnectionString()
		{
			//Connecting data base
			RaiseEvent(LocalizedString.Get("Lbl.ConnectingDB", new object[] { "..." }), true);

			string directory = Path.GetDirectoryName(DataBasePath);

			// Cleared before each lookup, so a password from an earlier call is not kept when none
			// is returned.
			this.Password = string.Empty;

			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				throw new FileNotFoundException("SE Path not found", directory);

			string mdpFileName = Path.Combine(directory, "SEDB.mdp");

			// The lookup reads "SEDB.mdp" from the database's directory and is given a connection
			// string built from the path and the StorageTools size limits.
			Context context = new StartAppContext(mdpFileName, "ZalreTix_container",
				string.Format("Data Source = \"{0}\"; Max Database Size = {1};  temp file max size = {2}", DataBasePath, StorageTools.MAX_DB_SIZE, StorageTools.MAX_TEMP_SIZE));

			context.Request(false);

			string sourceConnectionString = (string)context[Context.DataKey.CONNECTION_STRING];
			this.SourceConnectionString = sourceConnectionString;

			// When a password is returned, it is stored and also appended in quotes to the source
			// connection string used by the engine.
			if (context[Context.DataKey.PASSWORD] != null)
			{
				this.Password = (string)context[Context.DataKey.PASSWORD];
				this.SourceConnectionString = sourceConnectionString +
					"; password=\"" + (string)context[Context.DataKey.PASSWORD] + "\"";
			}

			RaiseEvent(LocalizedString.Get("Lbl.ConnectingDB", new object[] { LocalizedString.Get("Button.OK").ToLower() }), true);
			Wait();
		}

		#endregion

		#region IEventSource Members

		public event EventHandler<RepairChangedArgs> Changed
        {
            // Synchronized add and remove lock on the instance, so concurrent subscribers do not
            // lose updates to the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                changed += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                changed -= value;
            }
        }

        public void RaiseEvent(string message, bool performStep)
        {
            RaiseEvent(message, performStep, true);
        }

        /// <summary>
        /// Does nothing when there are no subscribers; log becomes CanLog on the args, and the
        /// two-argument overload always passes true.
        /// </summary>
        public void RaiseEvent(string message, bool performStep, bool log)
        {
            if (changed != null)
                changed(this, new RepairChangedArgs(message, performStep) { CanLog = log });
        }
        #endregion

        #region Public Members

        public string DataBasePath
        {
            get
            {
                return dataBasePath;
            }
            set
            {
                dataBasePath = value;
            }
        }

        public string OldDataBasePath
        {
            get { return oldDataBasePath; }
            set { oldDataBasePath = value; }
        }

        /// <summary>
        /// Set only at the end of a successful Execute.
        /// </summary>
        public TimeSpan ElaspedTime
        {
            get { return elapsedTime; }
            private set { elapsedTime = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        #endregion

        #region Privates

        /// <summary>
        /// The name of the temporary file name where rebuilding
        /// </summary>
        static readonly string tempDataBaseFileName = Guid.NewGuid() + ".sdf";
        /// <summary>
        /// The GUID is generated once per process, so all RepairContext instances share the same
        /// temp file name.
        /// </summary>
        public string TempDataBaseFileName
        {
            get { return RepairContext.tempDataBaseFileName; }
        }

        /// <summary>
        /// The corruption level
        /// </summary>
        public CorruptionLevel CorruptLevel
        {
            get { return corruptLevel; }
            set { corruptLevel = value; }
        }

        /// <summary>
        /// The connection string setting a temp data base file
        /// </summary>
        public string TempConnectionString
        {
            get
            {
                // Built once and then cached. Later changes to Password, MaxDataBaseSize or
                // MaxTempSize do not reach an already built string. The checks need
                // GetConnectionString to have run and the database file to still exist.
                if (string.IsNullOrEmpty(tempConnectionString))
                {
                    if (string.IsNullOrEmpty(SourceConnectionString))
                        throw new InvalidOperationException("The connection string is not set");
                    if (string.IsNullOrEmpty(DataBasePath))
                        throw new InvalidOperationException("The data base path is not set");
                    if (!File.Exists(DataBasePath))
                        throw new FileNotFoundException(string.Format("The file '{0}' does not exist", DataBasePath));
                    
                    StringBuilder b = new StringBuilder();
                    // The temp file sits in the database's directory, for example
                    // "C:\db\{guid}.sdf" for "C:\db\x.sdf".
                    string filePath = Path.Combine(Path.GetDirectoryName(DataBasePath), TempDataBaseFileName);
                    b.AppendFormat("data source=\"{0}\"", filePath);
                    b.AppendFormat("; max database size={0}", this.MaxDataBaseSize);
                    b.AppendFormat("; temp file max size={0}", this.MaxTempSize);
                    // The password is added only when non-empty; an empty password leaves the temp
                    // database without one.
                    if (!string.IsNullOrEmpty(this.Password))
                        b.AppendFormat("; password=\"{0}\"", this.Password);

                    tempConnectionString = b.ToString();
                }

                return tempConnectionString;
            }
        }

        public int MaxTempSize
        {
            get { return maxTempSize; }
            set { maxTempSize = value; }
        }

        public int MaxDataBaseSize
        {
            get { return maxDataBaseSize; }
            set { maxDataBaseSize = value; }
        }

        /// <summary>
        /// Holds the connection string with the password already appended when GetConnectionString
        /// found one.
        /// </summary>
        public string SourceConnectionString
        {
            get { return sourceConnectionString; }
            set { sourceConnectionString = value; }
        }

		#endregion
	}
}
