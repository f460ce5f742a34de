using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The device file MainVM.LoadBinFile reads at start (SavedLoanV4.bin, else SavedLoanV3.bin).
    /// </summary>
    public class SaveFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lanlaLia.Tests." + Guid.NewGuid().ToString("N"));

        public SaveFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string FileV4 => Path.Combine(_folder, MainVM.FileName);
        private string FileV3 => Path.Combine(_folder, MainVM.FileNameV3);

        [Fact]
        public void SavedGroupsAndDevicesLoadAsSaved()
        {
            var root = new GroupModel("All", "");
            var lobby = new GroupModel("Lobby", "");
            var device = new DeviceModel() { Name = "Projector 1", IpAddress = "127.0.0.1" };
            root.AllItems.Add(lobby);
            root.AllItems.Add(device);
            root.DeviceList.Add(device);
            using (Stream stream = File.Create(FileV4))
            {
                new BinaryFormatter().Serialize(stream, new List<object> { root });
            }

            GroupModel loaded = Assert.IsType<GroupModel>(Assert.Single(MainVM.LoadSaveFile(FileV4, FileV3)));

            Assert.Equal("All", loaded.Name);
            Assert.Equal("Lobby", Assert.IsType<GroupModel>(loaded.AllItems[0]).Name);
            Assert.Equal("Projector 1", Assert.Single(loaded.DeviceList).Name);
            Assert.Same(loaded.DeviceList[0], loaded.AllItems[1]);
        }

        [Fact]
        public void AFileHoldingATypeThatIsNotTheProgramsIsNotLoaded()
        {
            using (Stream stream = File.Create(FileV4))
            {
                new BinaryFormatter().Serialize(stream, new List<object> { new GroupModel("Lobby", ""), new System.Text.StringBuilder("x") });
            }

            Assert.Equal("All", Assert.IsType<GroupModel>(Assert.Single(MainVM.LoadSaveFile(FileV4, FileV3))).Name);
        }

        [Fact]
        public void WithoutAReadableFileTheRootGroupAllIsCreated()
        {
            Assert.Equal("All", Assert.IsType<GroupModel>(Assert.Single(MainVM.LoadSaveFile(FileV4, FileV3))).Name);

            File.WriteAllText(FileV4, "not a save file");
            GroupModel root = Assert.IsType<GroupModel>(Assert.Single(MainVM.LoadSaveFile(FileV4, FileV3)));
            Assert.Equal("All", root.Name);
            Assert.Empty(root.AllItems);
        }
    }
}
