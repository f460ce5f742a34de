/*
 * Turns a binary save file from an older version into current group, device and schedule model
 * objects, and keeps a JSON history of sent schedule commands. LoadSaveFileV3 deserializes through
 * a binder that maps old type names onto OldModel types and refuses types outside an allowed set.
 * It then converts each group or device recursively. Every converted schedule is recorded against
 * its old source schedule, so a group's schedule can later be shared as one object by the group
 * and all its descendants. ScheduleCommandHistoryCtrl holds a newest-first list that it loads from
 * and writes back to a JSON file, capped at 10000 entries; inserts and copies take a lock.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace lanlaLia.Tool
{
    public class SaveFileHelper
    {        
        public const string FileNameV3 = "SavedLoanV3.bin";
        public const string FileName = "SavedLoanV4.bin";

        /// <summary>
        /// 讀取舊版檔案
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<object> LoadSaveFileV3(string filename)
        {
            // Holds converted GroupModel and DeviceModel items in file order. A missing file
            // returns this list empty.
            List<object> objectList = new List<object>();
            if (System.IO.File.Exists(filename))
            {
                System.IO.Stream openFileStream = System.IO.File.OpenRead(filename);
                BinaryFormatter deserializer = new BinaryFormatter();
                // The binder must be set before Deserialize so that every type name in the file
                // passes through BindToType. A refused or unresolvable type ends deserialization
                // with a SerializationException thrown out of this method.
                deserializer.Binder = new SaveFileDeserializationBinder();
                // The root object must be a ViewableCollection<object>; any other root fails this
                // cast with InvalidCastException.
                var oldFileObject = (lanlaLia.OldModel.ViewableCollection<object>)deserializer.Deserialize(openFileStream);
                openFileStream.Close();
                foreach (var item in oldFileObject)
                {
                    // Exact type comparison, so items of any other type, subclasses included, are
                    // skipped without notice.
                    if (item.GetType() == typeof(lanlaLia.OldModel.Group))
                    {
                        objectList.Add(OldGroup2GroupModel(item as lanlaLia.OldModel.Group));
                    }
                    else if (item.GetType() == typeof(lanlaLia.OldModel.DeviceModel))
                    {
                        objectList.Add(OldDevice2DeviceModel(item as lanlaLia.OldModel.DeviceModel));
                    }
                }
            }

            return objectList;
        }

        /// <summary>
        /// 轉換舊版Group -> 新版GroupModel
        /// </summary>
        /// <param name="oldGroup"></param>
        /// <returns></returns>
        public static lanlaLia.Model.GroupModel OldGroup2GroupModel(lanlaLia.OldModel.Group oldGroup)
        {
            // Children are converted before this group's schedules. That way their schedule lists
            // already exist when the second pass below relinks inherited schedules.
            lanlaLia.Model.GroupModel group = new Model.GroupModel(oldGroup.Name, oldGroup.Memo);
            foreach (var item in oldGroup.AllItems)
            {
                if (item.GetType() == typeof(lanlaLia.OldModel.Group))
                {
                    group.AllItems.Add(OldGroup2GroupModel(item as lanlaLia.OldModel.Group));
                }
                else if (item.GetType() == typeof(lanlaLia.OldModel.DeviceModel))
                {
                    group.AllItems.Add(OldDevice2DeviceModel(item as lanlaLia.OldModel.DeviceModel));
                }
            }
            // --------排程表--------
            group.ScheduleEnableList.AddRange(oldGroup.ScheduleEnableList);
            foreach (var item in oldGroup.ScheduleList)
            {
                
                // The new schedule's Comefrom still holds the old source object. Only schedules
                // that started on this group are pointed at the new group. Inherited ones keep the
                // old ancestor reference, and the ancestor's own pass uses it to find and replace
                // them.
                var newSched = OldSchedule2ScheduleModel(item);
                if (item.ComeFrom == oldGroup)
                {
                    newSched.Comefrom = group;
                }
                group.ScheduleList.Add(newSched);
            }
            // Runs only after every schedule is converted. Example: old group G owns schedule S,
            // and child device D lists the same S. D's copy has Comefrom equal to old G, while G's
            // copy has Comefrom equal to new G. The call below replaces D's copy with G's copy.
            foreach (var item in group.ScheduleList)
            {
                if (item.Comefrom == group)
                {
                    InitChildScheduleList(item, group, oldGroup);
                }
            }
            // --------異常列表--------
            if (oldGroup.errorList != null)
                group.ErrorList.AddRange(oldGroup.errorList);

            return group;
        }

        /// <summary>
        /// 新建子項目的排程來源
        /// </summary>
        /// <param name="sched"></param>
        /// <param name="group"></param>
        /// <param name="oldGroup"></param>
        public static void InitChildScheduleList(lanlaLia.Model.ScheduleModel sched, lanlaLia.Model.GroupModel group, lanlaLia.OldModel.Group oldGroup)
        {
            // Walks the whole subtree recursively. Each child entry whose source is oldGroup and
            // that was converted from the same 2.x schedule as sched is replaced with the sched
            // instance, so the group and all its descendants share one ScheduleModel object.
            foreach (var item in group.AllItems)
            {
                // Only exact GroupModel and DeviceModel children are visited; other item types are
                // ignored.
                if (item.GetType() == typeof(lanlaLia.Model.GroupModel))
                {
                    lanlaLia.Model.GroupModel childGroup = item as lanlaLia.Model.GroupModel;
                    for (int i = 0; i < childGroup.ScheduleList.Count; i++)
                    {
                        if (childGroup.ScheduleList[i].Comefrom == oldGroup && IsSameOldSchedule(childGroup.ScheduleList[i], sched))
                        {
                            childGroup.ScheduleList[i] = sched;
                        }
                    }
                    // Recurses after this child's own list is patched, so copies inherited by
                    // grandchildren are replaced as well. Devices have no children, so they need
                    // no recursion.
                    InitChildScheduleList(sched, childGroup, oldGroup);
                }
                else if (item.GetType() == typeof(lanlaLia.Model.DeviceModel))
                {
                    lanlaLia.Model.DeviceModel dev = item as lanlaLia.Model.DeviceModel;
                    for (int i = 0; i < dev.ScheduleList.Count; i++)
                    {
                        if (dev.ScheduleList[i].Comefrom == oldGroup && IsSameOldSchedule(dev.ScheduleList[i], sched))
                        {
                            dev.ScheduleList[i] = sched;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The 2.x schedule each converted schedule came from. A 2.x group's schedule is the same
        /// object in the lists below it, so this finds its inherited copies; ref_id cannot, as it
        /// is renumbered per device and is 0 when never numbered.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<lanlaLia.Model.ScheduleModel, lanlaLia.OldModel.Schedule> _oldScheduleOf
            = new System.Runtime.CompilerServices.ConditionalWeakTable<lanlaLia.Model.ScheduleModel, lanlaLia.OldModel.Schedule>();

        /// <summary>
        /// False when either schedule was not made by OldSchedule2ScheduleModel and so has no table
        /// entry. The match uses reference identity, so two separate old schedules with equal
        /// contents never count as the same.
        /// </summary>
        private static bool IsSameOldSchedule(lanlaLia.Model.ScheduleModel a, lanlaLia.Model.ScheduleModel b)
        {
            return _oldScheduleOf.TryGetValue(a, out var oldA) && _oldScheduleOf.TryGetValue(b, out var oldB) && ReferenceEquals(oldA, oldB);
        }

        /// <summary>
        /// 轉換舊版Device -> 新版DeviceModel
        /// </summary>
        /// <param name="oldDev"></param>
        /// <returns></returns>
        public static lanlaLia.Model.DeviceModel OldDevice2DeviceModel(lanlaLia.OldModel.DeviceModel oldDev)
        {
            // Converts one device. Its schedules follow the same ownership rule as groups: only
            // schedules that started on this device are pointed at the new device.
            lanlaLia.Model.DeviceModel Dev = new Model.DeviceModel();
            Dev.Name = oldDev.Name;
            Dev.Memo = oldDev.Memo;
            Dev.IpAddress = oldDev.IpAddress;
            Dev.DeviceType = oldDev.DeviceType;
            // The old BooleanFlag becomes the checked state.
            Dev.IsChecked = oldDev.BooleanFlag;
            Dev.IsCrestron = oldDev.IsCrestron;

            // --------排程表--------
            Dev.ScheduleEnableList.AddRange(oldDev.ScheduleEnableList);
            foreach (var item in oldDev.ScheduleList)
            {
                var newSched = OldSchedule2ScheduleModel(item);
                // Schedules inherited from a group keep the old group reference here until that
                // group's relinking pass replaces them.
                if (item.ComeFrom == oldDev)
                {
                    newSched.Comefrom = Dev;
                }
                Dev.ScheduleList.Add(newSched);
            }

            return Dev;
        }

        /// <summary>
        /// 轉換舊版Schedule -> 新版ScheduleModel
        /// </summary>
        /// <param name="oldSched"></param>
        /// <returns></returns>
        public static lanlaLia.Model.ScheduleModel OldSchedule2ScheduleModel(lanlaLia.OldModel.Schedule oldSched)
        {
            lanlaLia.Model.ScheduleModel schedule = new Model.ScheduleModel();
            // ref_id is copied, but schedules are not matched by it.
            schedule.ref_id = oldSched.ref_id;
            schedule.Enable = oldSched.Enable;
            // This temporary link to the old object is what the callers compare against before
            // they redirect Comefrom.
            schedule.Comefrom = oldSched.ComeFrom;
            schedule.Command1 = oldSched.Command1;
            schedule.Command2 = oldSched.Command2;
            schedule.Command3 = oldSched.Command3;
            schedule.CommandImage1 = oldSched.CommandImage1;
            schedule.CommandImage2 = oldSched.CommandImage2;
            schedule.CommandImage3 = oldSched.CommandImage3;
            schedule.CommandInterval = oldSched.CommandInterval;
            schedule.CustomCommand = oldSched.CustomCommand;
            schedule.ScheduledEvent = OldScheduledEvent2ScheduleEvent(oldSched.ScheduledEvent);
            schedule.CheckedTime = oldSched.CheckedTime;
            // Records every converted schedule so IsSameOldSchedule can match copies. The key is
            // always a new object, so Add never meets an existing key.
            _oldScheduleOf.Add(schedule, oldSched);

            return schedule;
        }

        /// <summary>
        /// 轉換舊版ScheduledEvent -> 新版ScheduleEvent
        /// </summary>
        /// <param name="schedEvent"></param>
        /// <returns></returns>
        public static object OldScheduledEvent2ScheduleEvent(object schedEvent)
        {
            // A null event throws NullReferenceException at GetType.
            Type schedEventType = schedEvent.GetType();
            if (schedEventType == typeof(lanlaLia.OldModel.OneTimeEvent))
            {
                lanlaLia.OldModel.OneTimeEvent obj = schedEvent as lanlaLia.OldModel.OneTimeEvent;
                return new Model.OneTimeEvent()
                {
                    Date = obj.Date,
                    Hours = obj.Hours,
                    Minutes = obj.Minutes
                };
            }
            else if (schedEventType == typeof(lanlaLia.OldModel.WeeklyEvent))
            {
                lanlaLia.OldModel.WeeklyEvent obj = schedEvent as lanlaLia.OldModel.WeeklyEvent;
                return new Model.WeeklyEvent()
                {
                    Days = obj.Days,
                    Hours = obj.Hours,
                    Minutes = obj.Minutes
                };
            }
            else if (schedEventType == typeof(lanlaLia.OldModel.EveryDayEvent))
            {
                lanlaLia.OldModel.EveryDayEvent obj = schedEvent as lanlaLia.OldModel.EveryDayEvent;
                return new Model.EveryDayEvent()
                {
                    Hours = obj.Hours,
                    Minutes = obj.Minutes
                };
            }

            // Event types other than the three handled here leave the new schedule's
            // ScheduledEvent null.
            return null;
        }
    }

    /// <summary>
    /// Maps type names recorded in old save files onto current types during BinaryFormatter
    /// deserialization. Only types that pass IsAllowedType are returned.
    /// </summary>
    internal class SaveFileDeserializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // Older files recorded these types directly under lanlaLia, and each rename points them
            // at the matching lanlaLia.OldModel type. IndexOf matches substrings, so names nested
            // inside generic type arguments are renamed too. Any name that merely starts with one
            // of these prefixes, such as lanlaLia.ScheduleX, is rewritten as well.
            if (typeName.IndexOf("lanlaLia.Group") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.Group", "lanlaLia.OldModel.Group");
            }
            if (typeName.IndexOf("lanlaLia.ViewableCollection") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.ViewableCollection", "lanlaLia.OldModel.ViewableCollection");
            }
            if (typeName.IndexOf("lanlaLia.DeviceModel") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.DeviceModel", "lanlaLia.OldModel.DeviceModel");
            }
            if (typeName.IndexOf("lanlaLia.Schedule") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.Schedule", "lanlaLia.OldModel.Schedule");
            }
            if (typeName.IndexOf("lanlaLia.OneTimeEvent") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.OneTimeEvent", "lanlaLia.OldModel.OneTimeEvent");
            }
            if (typeName.IndexOf("lanlaLia.WeeklyEvent") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.WeeklyEvent", "lanlaLia.OldModel.WeeklyEvent");
            }
            if (typeName.IndexOf("lanlaLia.EveryDayEvent") >= 0)
            {
                typeName = typeName.Replace("lanlaLia.EveryDayEvent", "lanlaLia.OldModel.EveryDayEvent");
            }

            // Example: a name such as System.Collections.Generic.List`1[[lanlaLia.Schedule, asm]]
            // has already become ...[[lanlaLia.OldModel.Schedule, asm]] at this point. It is then
            // resolved as an assembly-qualified name, and Type.GetType gives null when it cannot
            // be resolved.
            typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            if (typeToDeserialize == null || !IsAllowedType(typeToDeserialize))
            {
                throw new SerializationException(string.Format("Type '{0}, {1}' is not permitted in a save file.", typeName, assemblyName));
            }
            return typeToDeserialize;
        }

        private static readonly string[] CollectionNamespaces = { "System.Collections", "System.Collections.Generic", "System.Collections.ObjectModel" };

        /// <summary>
        /// Checks recursively. Arrays are judged by their element type. Generic types need every
        /// type argument allowed before the type itself is considered.
        /// </summary>
        private static bool IsAllowedType(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowedType(type.GetElementType());
            }
            if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowedType))
            {
                return false;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset) || type == typeof(Guid))
            {
                return true;
            }
            // Nullable<T> passes here, because its argument was already checked above.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return true;
            }
            // Any type from this program's own assembly is allowed, which covers every OldModel
            // type.
            if (type.Assembly == typeof(SaveFileHelper).Assembly)
            {
                return true;
            }
            // Other types must come from the core library or the assembly holding Uri, and their
            // namespace must exactly equal one in the list. Example: List<OldModel.Schedule>
            // passes, because its argument is from this assembly and List sits in
            // System.Collections.Generic. A namespace such as System.Collections.Concurrent is
            // refused.
            return (type.Assembly == typeof(object).Assembly || type.Assembly == typeof(System.Uri).Assembly)
                && CollectionNamespaces.Contains(type.Namespace);
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            base.BindToName(serializedType, out assemblyName, out typeName);
        }
    }

    /// <summary>
    /// Keeps the schedule command history, newest first, in memory and mirrors it to a JSON file
    /// after every load and every insert.
    /// </summary>
    public class ScheduleCommandHistoryCtrl
    {
        #region 上傳下載檔案
        private string _saveFilePath;
        private List<Model.ScheduleCommandHistoryModel> _historyList;
        /// <summary>
        /// Guards the list in InsertHistory and GetHistoryList; LoadFile and SaveFile do not take
        /// it themselves.
        /// </summary>
        private Object _lockObj = new object();

        public ScheduleCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new List<Model.ScheduleCommandHistoryModel>();
            _saveFilePath = saveFilePath;

            // Loading happens in the constructor, and LoadFile rethrows its errors, so a broken
            // file makes construction fail.
            LoadFile();
        }

        public List<Model.ScheduleCommandHistoryModel> LoadFile(string filePath = "")
        {
            // Only the empty string selects the configured path. A null path finds no file, so the
            // method returns the empty list.
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }
            // Cleared before the existence check, so a missing file leaves an empty history.
            _historyList.Clear();
            if (!System.IO.File.Exists(filePath)) { return _historyList; }

            try
            {                
                var readbytes = System.IO.File.ReadAllText(filePath);
                _historyList = JsonConvert.DeserializeObject<List<Model.ScheduleCommandHistoryModel>>(readbytes);

                // Sorted newest first to match Insert(0) and the cap in SaveFile, which keeps the
                // front of the list.
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();

                foreach (var item in _historyList)
                {
                    if (item.CreatorName == null || item.CreatorName == "")
                    {
                        // Entries without a creator are given the current account's username.
                        item.CreatorName = AccountManager.Instance.CurrentAccount.Username;
                    }
                }

                // Writes the filled-in, sorted list back. It always writes to the configured path,
                // even when the list was loaded from another one.
                SaveFile();
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see the original exception.
                throw;
            }

            return _historyList;
        }

        public void SaveFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            try
            {
                // Creates a missing parent directory first. Any failure in this block, including
                // write errors, is swallowed and not reported.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                }

                // Since the list is newest first, this drops the oldest entries. Example: with
                // 10003 entries, index 10000 is removed three times, leaving 10000.
                while (_historyList.Count > 10000)
                {
                    _historyList.RemoveAt(10000);
                }

                string JSONObj = JsonConvert.SerializeObject(_historyList);
                System.IO.File.WriteAllText(filePath, JSONObj);
            }
            catch (Exception)
            {
            }
        }

        public void InsertHistory(Model.ScheduleCommandHistoryModel model)
        {
            if (model == null) { return; }

            lock (_lockObj)
            {
                // New entries go to the front, and each insert rewrites the whole file.
                _historyList.Insert(0, model);
                SaveFile();
            }
        }

        /// <summary>
        /// 取得指令Body內容
        /// 以空白分隔，第一行往後則為內容
        /// </summary>
        /// <param name="rawCmd"></param>
        /// <returns></returns>
        public string GetCommandParameter(string rawCmd)
        {
            // Only a command starting with "~" has a parameter. It is the second space-separated
            // token, and repeated spaces are collapsed. Example: "~cmd  a b" gives "a"; anything
            // else gives "".
            string param = "";

            if (rawCmd != "" && rawCmd != null && rawCmd.IndexOf("~") == 0)
            {
                string[] items = rawCmd.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 1)
                {
                    param = items[1];
                }
            }

            return param;
        }

        public List<Model.ScheduleCommandHistoryModel> GetHistoryList()
        {
            List<Model.ScheduleCommandHistoryModel> ret = null;

            lock (_lockObj)
            {
                // Returns a copy of the list so callers can enumerate it without the lock. The
                // entries themselves are the same objects as in the history.
                ret = new List<Model.ScheduleCommandHistoryModel>(_historyList);
            }

            return ret;
        }
        #endregion
    }
}
