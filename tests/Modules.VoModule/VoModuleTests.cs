/*
 * Drives the VO test view model alone, built on a fake module controller that holds one Vo session
 * per ear, a settings manager with JPEG quality 80 and an earside controller set to Left. No
 * camera is present, so pictures come from PNG or text files written to a per-instance temp
 * folder. One test loads a picture and follows it from the left session to the right when its side
 * changes, then deletes it. The other checks that a file with no picture throws and leaves both
 * sessions and the image list empty. Activate in the constructor is paired with Deactivate in
 * Dispose, which also deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Vo;
using Common.Data.Common;
using Common.Data.Vo;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Modules.VoModule.ViewModels;
using Tests.AudBaseModule;
using Xunit;

namespace Tests.VoModule
{
    /// <summary>
    /// The VO test on a computer without the camera driver, with the Vo sessions of both ears: the
    /// module view model builds WPF icons, so the test view model is driven on its own.
    /// </summary>
    public class VoTestTests : IDisposable
    {
        private readonly ISession m_left = new SimpleSession(ModuleId.Vo, Earside.Left);
        private readonly ISession m_right = new SimpleSession(ModuleId.Vo, Earside.Right);
        /// <summary>
        /// A new GUID per test instance keeps each test's files apart; Dispose deletes the folder
        /// with its contents.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "VoTest" + Guid.NewGuid().ToString("N"));
        private readonly VoTestViewModel m_test;

        public VoTestTests()
        {
            Directory.CreateDirectory(m_folder);
            // The settings fake's GetSetting entry is a VoSettings whose JpeqQuality is 80; the
            // earside controller below starts on Left, which is the "current ear" for pictures
            // loaded with Earside.Undefined.
            var settings = Fake<ISettingsManager>.Create(new Dictionary<string, object> { ["GetSetting"] = new VoSettings { JpeqQuality = 80 } });
            var controller = Fake<IModuleController>.Create(new Dictionary<string, object>
            {
                ["SettingsManager"] = settings,
                ["Sessions"] = new Seldavex.MvvmTools.Collections.ObservableCollection<ISession> { m_left, m_right },
                ["EarsideController"] = new EarsideController(null, Earside.Left),
            });
            // The second argument is null here; the test view model is built without the module
            // view model.
            m_test = new VoTestViewModel(controller, null);
            m_test.Activate();
        }

        public void Dispose()
        {
            m_test.Deactivate();
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Returns the session's only VoDataSet, or null when it has none; more than one VoDataSet
        /// would throw.
        /// </summary>
        private static VoDataSet Pictures(ISession session) => session.OfType<VoDataSet>().SingleOrDefault();

        [Fact]
        public void APictureGoesToTheCurrentEarAndMovesWithItsSide()
        {
            // With no camera driver, no camera is valid and neither camera toggle is offered.
            Assert.False(m_test.IsValidCamera);
            Assert.False(m_test.CanToggleCamera1 || m_test.CanToggleCamera2);

            var file = Path.Combine(m_folder, "ear.png");
            using (var bitmap = new Bitmap(32, 24))
                bitmap.Save(file, ImageFormat.Png);
            // Undefined side: the picture goes to the current ear, Left, so it lands in m_left's
            // data set.
            m_test.LoadPicture(file, Earside.Undefined);

            var picture = Assert.Single(Pictures(m_left));
            Assert.Equal(Earside.Left, picture.Earside);
            // First left picture, hence label L1.
            Assert.Equal("L1", picture.Label);
            using (var stored = picture.GetBitmap())
            {
                // The PNG is stored re-encoded as JPEG at its original 32 by 24 size.
                Assert.Equal(ImageFormat.Jpeg, stored.RawFormat);
                Assert.Equal(new Size(32, 24), stored.Size);
            }
            Assert.Same(picture, Assert.Single(m_test.Images).DataImage);
            // Loading selects the new picture, so SelectedImage is the one entry in Images.
            Assert.Same(m_test.Images[0], m_test.SelectedImage);

            // Changing the side moves the same data image from the left session's data set to the
            // right's; the view keeps one entry pointing at it.
            m_test.SelectedImage.Earside = Earside.Right;
            Assert.Empty(Pictures(m_left));
            Assert.Same(picture, Assert.Single(Pictures(m_right)));
            Assert.Same(picture, m_test.SelectedImage.DataImage);
            Assert.Single(m_test.Images);

            // DeleteImage acts on the selection: it removes the picture from the right session and
            // the list and clears SelectedImage.
            m_test.DeleteImage();
            Assert.Empty(Pictures(m_right));
            Assert.Empty(m_test.Images);
            Assert.Null(m_test.SelectedImage);
        }

        [Fact]
        public void AFileThatHoldsNoPictureIsRefusedAndNothingIsStored()
        {
            var file = Path.Combine(m_folder, "notes.jpg");
            File.WriteAllText(file, "not a picture");

            Assert.ThrowsAny<ArgumentException>(() => m_test.LoadPicture(file, Earside.Right));
            // SelectMany over all VoDataSets yields nothing whether the session has an empty data
            // set or none at all, unlike Pictures.
            Assert.Empty(m_left.OfType<VoDataSet>().SelectMany(d => d));
            Assert.Empty(m_right.OfType<VoDataSet>().SelectMany(d => d));
            Assert.Empty(m_test.Images);
        }
    }
}
