using DorveDex.DTO;

namespace DorveDex.Managers.DataManager
{
    /// <summary>
    /// This class will be used to store data across different Views. 
    /// A View can store data into this DataManager class and another one can consume the 
    /// data stored. This class also has features to manage the session data, 
    /// storage of user object, permissions etc.
    /// </summary>
    class DataManager
    {
        /// <summary>
        /// Created lazily by the Instance getter. Setting Instance to null makes the next read
        /// build a fresh object.
        /// </summary>
        private static DataManager _instance = null;

        public UserObject CurrentUser { get; set; }
        public DorveDex.MainWindow SettingsWindows { get; set; }
        public int ExitCounter { get; set; }
        public double CurrentPermission { get; set; }
        public bool ShouldReloadPermission { get; set; }

        #region Constructor
        public DataManager()
        {
            CurrentUser = null;
            // NaN marks "no permission loaded". Test it with double.IsNaN, since NaN == NaN is
            // false.
            CurrentPermission = double.NaN;
        }
        #endregion

        #region SessionData
        /// <summary>
        /// Clears only the user and the permission. ExitCounter, SettingsWindows and
        /// ShouldReloadPermission keep their values.
        /// </summary>
        public static void DeleteAllData()
        {
            if (Instance != null)
            {
                Instance.CurrentUser = null;
                Instance.CurrentPermission = double.NaN;
            }
        }
        #endregion

        public static DataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataManager();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
    }
}
