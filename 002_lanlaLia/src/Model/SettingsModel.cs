/*
 * Holds application settings: favorite commands, group tags, email settings, two custom command
 * lists and miscellaneous options. The constructor creates both lists and both custom command
 * lists and sets the 24-hour format, a reconnect timeout count of 3 and a runtime reminder of
 * 15000. It leaves EmailSettings and Version null. Clone gives a copy whose collections and nested
 * models are cloned, so editing the copy's lists does not touch the source's.
 */
using lanlaLia.Lib;
using lanlaLia.Tool;
using System;
using System.Collections.Generic;

namespace lanlaLia.Model
{
	public class SettingsModel
	{
		public SettingsModel()
		{
			FavoriteCommandList = new List<FavoriteCommandModel>();
			GroupTagList = new List<GroupTagModel>();
			IsTwentyFourFormat = true;
			TimeoutCountForReconnect = 3;
            RuntimeReminder = 15000;
            OCHubCustomCommandList = new CustomCommandListModel();
            GeneralCustomCommandList = new CustomCommandListModel();
        }

        #region Custom Command

        public List<FavoriteCommandModel> FavoriteCommandList { set; get; }
        public List<GroupTagModel> GroupTagList { set; get; }
		public EmailSettingsModel EmailSettings { set; get; }
        public CustomCommandListModel OCHubCustomCommandList { set; get; }
        public CustomCommandListModel GeneralCustomCommandList { set; get; }
        #endregion

        #region Misc

        public bool IsTwentyFourFormat { set; get; }
		public int TimeoutCountForReconnect { set; get; }
        public int RuntimeReminder { set; get; }
        public string Version { set; get; }
        public bool IsLicenseExpiredNoticeShown { set; get; }
        public bool IsBasicFeaturesMode { set; get; }

        #endregion

        /// <summary>
        /// Custom clone function for FavoriteCommandList's FavoriteCommandModel and GroupTagList's GroupTagModel.
        /// </summary>
        public SettingsModel Clone()
		{
			// MemberwiseClone copies the value members and Version. The reference members are then
			// replaced below, and each list is rebuilt from per-item Clone calls. A null list or
			// custom command list throws here, because the code reads each one directly.
			var cloneOP = MemberwiseClone() as SettingsModel;
			cloneOP.FavoriteCommandList = new List<FavoriteCommandModel>();
			cloneOP.GroupTagList = new List<GroupTagModel>();
			foreach (var item in FavoriteCommandList)
			{
				cloneOP.FavoriteCommandList.Add(item.Clone());
			}
			foreach (var item in GroupTagList)
			{
				cloneOP.GroupTagList.Add(item.Clone());
			}
            // The clone gets its own custom-command objects, filled from clones of the source,
            // so no instances are shared with the source.
            cloneOP.OCHubCustomCommandList = new CustomCommandListModel();
            cloneOP.OCHubCustomCommandList.Update(OCHubCustomCommandList.Clone());
            cloneOP.GeneralCustomCommandList = new CustomCommandListModel();
            cloneOP.GeneralCustomCommandList.Update(GeneralCustomCommandList.Clone());
            // EmailSettings can be null because the constructor never sets it; the
            // null-conditional operator then leaves the clone's value null.
            cloneOP.EmailSettings = EmailSettings?.Clone();

            return cloneOP;
		}
	}
}
