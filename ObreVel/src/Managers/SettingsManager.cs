/*
 * Gives each registered object its own group of settings events and drives them all against one
 * shared storage. An object calls RegisterObject and subscribes to its group's CreateDefault, Load
 * and Save events. LoadFromFile raises Load for every group when the file exists, and
 * CreateDefault when it is missing or on any error. SaveToFile raises Save for every group and
 * then writes the storage to the file. Each group tracks whether defaults were created since the
 * last load or save.
 */
using System;
using System.Collections.Generic;
using ObreVel.Utilities;


namespace ObreVel.Managers
{
    public class SettingsGroup
    {
        #region Public events

        public event SettingsManagerEventHandler CreateDefault;

        internal void OnCreateDefault(Storage db)
        {
            // Defaults count as unsaved changes, so IsModified stays true until the next OnLoad or
            // OnSave.
            _isModified = true;
            if (CreateDefault != null)
                CreateDefault(_settingsManager, db);
        }

        public event SettingsManagerEventHandler Load;

        internal void OnLoad(Storage db)
        {
            _isModified = false;
            if (Load != null)
                Load(_settingsManager, db);
        }

        public event SettingsManagerEventHandler Save;

        internal void OnSave(Storage db)
        {
            _isModified = false;
            if (Save != null)
                Save(_settingsManager, db);
        }

        #endregion Public events

        #region Public properties

        public bool IsModified
        {
            get { return _isModified; }
        }

        #endregion Public properties

        #region Public and private fields

        private SettingsManager _settingsManager;
        private bool _isModified;

        #endregion Public and private fields

        #region Constructors

        internal SettingsGroup(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        #endregion Constructors

        /// <summary>
        /// Drops every subscriber, so a released group raises nothing even if the manager still
        /// calls it.
        /// </summary>
        public void Release()
        {
            CreateDefault = null;
            Load = null;
            Save = null;

            _isModified = false;
        }


        /// <summary>
        /// Raises this object's Save, which writes only its values into the shared storage; the
        /// file is not touched until SaveToFile.
        /// </summary>
        public void Update(object sender)
        {
            _settingsManager.UpdateObject(sender);
        }

        public void UnRegisterObject(object sender)
        {
            _settingsManager.UnRegisterObject(sender);
        }

    }

    public class SettingsManager
    {
        /// <summary>
        /// Keyed by the registering object itself, so one object maps to one group. The single
        /// Storage instance is shared by all groups.
        /// </summary>
        private Dictionary<object, SettingsGroup> groups = new Dictionary<object, SettingsGroup>();
        private Storage storage = new Storage();

        private string _defaultFileName;
        public string DefaultFileName
        {
            get { return _defaultFileName; }
            set { _defaultFileName = value; }
        }

        public SettingsManager(string defaultFileName)
        {
            _defaultFileName = defaultFileName;
        }

        public SettingsGroup RegisterObject(object sender)
        {
            SettingsGroup result;

            // Registering the same object twice returns the existing group, so handlers added
            // again would then run twice.
            if (!groups.TryGetValue(sender, out result))
            {
                result = new SettingsGroup(this);
                groups.Add(sender, result);
            }

            return result;
        }

        public void UnRegisterObject(object sender)
        {
            SettingsGroup result;
            if (groups.TryGetValue(sender, out result))
            {
                // Release runs before removal so the group's subscribers are dropped. Remove does
                // nothing for an unknown object.
                result.Release();
            }

            groups.Remove(sender);
        }

        public void UpdateObject(object sender)
        {
            SettingsGroup group;
            if (groups.TryGetValue(sender, out group))
                group.OnSave(storage);
        }

        public void SaveToFile(string FileName)
        {
            try
            {
                // Every group writes into the storage first, so the file receives all registered
                // values. Handlers must not register or unregister objects here: changing the
                // dictionary during enumeration throws. A failure is traced and passed on to the
                // caller.
                foreach (KeyValuePair<object, SettingsGroup> item in groups)
                {
                    item.Value.OnSave(storage);                    
                }

                // A missing file and its directory are created empty first. In both branches the
                // storage then writes into the file.
                if (!System.IO.File.Exists(FileName))
                {
                    CreateGlobalSettingFile(FileName);
                    storage.SaveToFile(FileName);
                }
                else
                {
                    storage.SaveToFile(FileName);
                }                
            }
            catch (Exception ex)
            {
                Utils.TraceException(ex);
                throw;
            }
        }

        public void SaveToFile()
        {
            SaveToFile(_defaultFileName);            
        }

        public void LoadFromFile(string FileName)
        {
            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    storage.LoadFromFile(FileName);

                    // The same enumeration rule applies as in SaveToFile, and Utils.ProcessEvents
                    // is called after each group's handlers.
                    foreach (KeyValuePair<object, SettingsGroup> item in groups)
                    {
                        item.Value.OnLoad(storage);

                        Utils.ProcessEvents();
                    }
                }
                // default
                else
                {
                    foreach (KeyValuePair<object, SettingsGroup> item in groups)
                    {
                        item.Value.OnCreateDefault(storage);

                        Utils.ProcessEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside a Load handler, gives every group defaults, so
                // groups that already loaded are overwritten.
                foreach (KeyValuePair<object, SettingsGroup> item in groups)
                {
                    item.Value.OnCreateDefault(storage);

                    Utils.ProcessEvents();
                }
            }
        }

        private void CreateGlobalSettingFile(string FileName)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
            if (!System.IO.File.Exists(FileName))
            {
                if (System.IO.Directory.Exists(fi.DirectoryName) == false)
                {
                    System.IO.Directory.CreateDirectory(fi.DirectoryName);
                }

                if (System.IO.Directory.Exists(fi.DirectoryName))
                {
                    // The new stream is disposed at once so the file is not held open when the
                    // storage writes to it.
                    System.IO.FileStream fileStream = System.IO.File.Create(FileName);
                    fileStream.Dispose();
                }
            }
        }

        public void LoadFromFile()
        {
            LoadFromFile(_defaultFileName);
        }
    }
}
