/*
 * Checks that the data manager screen hands a picked file to a viewer found through a service
 * broker, and that it copes when no viewer exists. Screen builds the module over a hand-made
 * Broker, and RecordingViewer logs every path it is asked to show, so each test reads the outcome
 * from its Shown list. Viewers are added to the broker before Screen is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DortaTro.XtFramework;
using TALTANOR.DataManagement;
using TALTANOR.DataManagement.VisualComponents;
using TALTANOR.Viewer.Interface;
using Xunit;

namespace Dortatro.Scope.Tests
{
    public class DataManagerTests
    {
        /// <summary>
        /// Fake viewer that declares .VSS and .VSM in upper case. The first test expects a
        /// lower-case .vss path to be accepted, so it also checks that extension matching ignores
        /// case.
        /// </summary>
        private class RecordingViewer : IFileViewerService, IXtServiceProvider
        {
            public readonly List<string> Shown = new List<string>();
            public ReadOnlyCollection<string> SupportedFileExtensions => new List<string> { ".VSS", ".VSM" }.AsReadOnly();
            public void ShowFile(string filePath) => Shown.Add(filePath);
            public string Name => "viewer";
            public ReadOnlyCollection<Type> RequiredServices => new List<Type>().AsReadOnly();
            public ReadOnlyCollection<Type> SupportedServices => new List<Type> { typeof(IFileViewerService) }.AsReadOnly();
            public void Initialize(IXtServiceBroker broker) { }
            /// <summary>
            /// Returns itself only for IFileViewerService, matching SupportedServices; any other
            /// type gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IFileViewerService) ? this : null;
        }

        private class Broker : IXtServiceBroker
        {
            public readonly List<IXtServiceProvider> Providers = new List<IXtServiceProvider>();
            /// <summary>
            /// Returns the providers whose SupportedServices contain the type. With an empty
            /// Providers list the result is empty, which is the second test's setup.
            /// </summary>
            public ReadOnlyCollection<IXtServiceProvider> GetProvidersOf(Type serviceType) =>
                Providers.FindAll(p => p.SupportedServices.Contains(serviceType)).AsReadOnly();
        }

        /// <summary>
        /// InitializeModule has to run before Control is read. The cast asserts that the module's
        /// control is a DataManagerMain.
        /// </summary>
        private static DataManagerMain Screen(Broker broker)
        {
            DataManagerModule module = new DataManagerModule(broker);
            module.InitializeModule();
            return (DataManagerMain)module.Control;
        }

        [Fact]
        public void PickedFileReachesTheViewerThatSupportsItsExtension()
        {
            Broker broker = new Broker();
            RecordingViewer viewer = new RecordingViewer();
            broker.Providers.Add(viewer);
            DataManagerMain screen = Screen(broker);

            Assert.True(screen.ShowFile("/data/frame.vss"));
            // .txt is not among the viewer's extensions, so ShowFile reports false and Shown must
            // hold only the .vss path.
            Assert.False(screen.ShowFile("/data/notes.txt"));
            Assert.Equal(new[] { "/data/frame.vss" }, viewer.Shown);
        }

        [Fact]
        public void WithNoViewerTheScreenSaysSoInsteadOfFailing()
        {
            DataManagerMain screen = Screen(new Broker());

            Assert.False(screen.ShowFile("/data/frame.vss"));
            // Instead of throwing, the screen is expected to show the no-viewer text in its first
            // child control and still have a menu strip.
            Assert.Contains(DataManagerMain.NoViewerMessage, screen.Controls[0].Text);
            Assert.NotNull(screen.MenuStrip);
        }
    }
}
