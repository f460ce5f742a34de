using System;
using System.Linq;
using lanlaLia.Model;
using lanlaLia.Tool;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The schedules of a 2.x device file (SavedLoanV3.bin), as SaveFileHelper converts them when
    /// MainVM.LoadSaveFile meets such a file. The file load itself (LoadSaveFileV3, OldGroup2GroupModel)
    /// cannot run under Mono: it names OldModel.DeviceModel, whose Visibility field is a WPF type.
    /// </summary>
    public class LegacyScheduleImportTests
    {
        private static OldModel.Schedule OldSchedule(object owner, object scheduledEvent)
        {
            return new OldModel.Schedule() { ComeFrom = owner, Enable = true, Command1 = "~0000 1", CommandInterval = 5, ScheduledEvent = scheduledEvent };
        }

        [Fact]
        public void A2xScheduleKeepsItsCommandsAndItsEvent()
        {
            var owner = new OldModel.Group("Lobby", "");
            var days = new bool[] { false, true, false, true, false, true, false };

            ScheduleModel weekly = SaveFileHelper.OldSchedule2ScheduleModel(OldSchedule(owner, new OldModel.WeeklyEvent() { Hours = 7, Minutes = 30, Days = days }));
            ScheduleModel once = SaveFileHelper.OldSchedule2ScheduleModel(OldSchedule(owner, new OldModel.OneTimeEvent() { Hours = 22, Minutes = 5, Date = new DateTime(2020, 3, 1) }));
            ScheduleModel daily = SaveFileHelper.OldSchedule2ScheduleModel(OldSchedule(owner, new OldModel.EveryDayEvent() { Hours = 8, Minutes = 0 }));

            Assert.True(weekly.Enable);
            Assert.Equal("~0000 1", weekly.Command1);
            Assert.Equal(5, weekly.CommandInterval);
            Assert.Same(owner, weekly.Comefrom);
            WeeklyEvent weeklyEvent = Assert.IsType<WeeklyEvent>(weekly.ScheduledEvent);
            Assert.Equal((7, 30), (weeklyEvent.Hours, weeklyEvent.Minutes));
            Assert.Equal(days, weeklyEvent.Days);
            OneTimeEvent onceEvent = Assert.IsType<OneTimeEvent>(once.ScheduledEvent);
            Assert.Equal((22, 5, new DateTime(2020, 3, 1)), (onceEvent.Hours, onceEvent.Minutes, onceEvent.Date));
            EveryDayEvent dailyEvent = Assert.IsType<EveryDayEvent>(daily.ScheduledEvent);
            Assert.Equal((8, 0), (dailyEvent.Hours, dailyEvent.Minutes));
        }

        [Fact]
        public void A2xCustomCommandIsKeptAsTheDialogsSaveOne()
        {
            // ScheduleVM moves a 2.x custom command into CommandList; Worker sends its CommandStr.
            var old = OldSchedule(new OldModel.Group("Lobby", ""), new OldModel.EveryDayEvent() { Hours = 8 });
            old.CustomCommand = true;
            ScheduleCommandData cmd = new lanlaLia.ViewModel.ScheduleVM(SaveFileHelper.OldSchedule2ScheduleModel(old)).GetModel().CommandList[0];

            Assert.Equal(("Custom", "~0000 1", true), (cmd.CommandType, cmd.CommandStr, cmd.IsCustomCommand));
        }

        [Fact]
        public void AGroupsScheduleIsSharedByTheGroupsAndDevicesBelowIt()
        {
            // In a 2.x file a group's schedule stands in its own list and in those of the groups
            // and devices below it, each time pointing at the group that owns it.
            var oldGroup = new OldModel.Group("All", "");
            OldModel.Schedule oldSchedule = OldSchedule(oldGroup, new OldModel.EveryDayEvent() { Hours = 8 });
            var group = new GroupModel("All", "");
            var child = new GroupModel("Lobby", "");
            var device = new DeviceModel() { Name = "Projector 1" };
            child.AllItems.Add(device);
            group.AllItems.Add(child);
            child.ScheduleList.Add(SaveFileHelper.OldSchedule2ScheduleModel(oldSchedule));
            device.ScheduleList.Add(SaveFileHelper.OldSchedule2ScheduleModel(oldSchedule));
            ScheduleModel own = SaveFileHelper.OldSchedule2ScheduleModel(oldSchedule);
            own.Comefrom = group;

            SaveFileHelper.InitChildScheduleList(own, group, oldGroup);

            Assert.Same(own, Assert.Single(child.ScheduleList));
            Assert.Same(own, Assert.Single(device.ScheduleList));
        }

        [Fact]
        public void EachOfAGroupsSchedulesIsSharedOnceInOrder()
        {
            // Two schedules of one group; 2.x files leave ref_id at 0 on group schedules.
            var oldGroup = new OldModel.Group("All", "");
            OldModel.Schedule[] oldSchedules = { OldSchedule(oldGroup, new OldModel.EveryDayEvent() { Hours = 8 }), OldSchedule(oldGroup, new OldModel.EveryDayEvent() { Hours = 20 }) };
            var group = new GroupModel("All", "");
            var child = new GroupModel("Lobby", "");
            var device = new DeviceModel() { Name = "Projector 1" };
            child.AllItems.Add(device);
            group.AllItems.Add(child);
            foreach (OldModel.Schedule oldSchedule in oldSchedules)
            {
                child.ScheduleList.Add(SaveFileHelper.OldSchedule2ScheduleModel(oldSchedule));
                device.ScheduleList.Add(SaveFileHelper.OldSchedule2ScheduleModel(oldSchedule));
            }
            ScheduleModel[] own = oldSchedules.Select(SaveFileHelper.OldSchedule2ScheduleModel).ToArray();

            // As OldGroup2GroupModel does for each schedule the group owns.
            foreach (ScheduleModel schedule in own)
            {
                schedule.Comefrom = group;
                SaveFileHelper.InitChildScheduleList(schedule, group, oldGroup);
            }

            Assert.Equal(own, child.ScheduleList);
            Assert.Equal(own, device.ScheduleList);
        }
    }
}
