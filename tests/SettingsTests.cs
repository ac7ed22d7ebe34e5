using System;
using DradaVia.VisualAssist.Interop;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VaTests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            NativeEngine.ResetSettings();
            NativeEngine.Attach();
        }

        [Fact]
        public void AttachReadsTheEngineSettings()
        {
            VaSettings settings = VaManagedService.Get().Settings;
            Assert.True(settings.IsAttachedToVA());
            // These are the defaults that ResetSettings puts in the engine.
            Assert.Equal(17, settings.IdeVersion);
            Assert.Equal("hlsl;fx", settings.ShaderExtensions);
            Assert.Equal(-1, settings.ColorBuildOutputBg);
            Assert.True(settings.ColorFindResults == false && settings.ColorViews);
        }

        [Fact]
        public void SettingsChangedRefreshesBeforeRaising()
        {
            VaSettings settings = VaManagedService.Get().Settings;
            bool? seen = null;
            EventHandler<EventArgs> handler = (s, e) => seen = ((VaSettings)s).LocalSymbolsInBold;
            settings.OnSettingsChanged += handler;
            NativeEngine.Settings["LocalSymbolsInBold"] = false;
            try
            {
                // The engine already holds false, but the cached value is still true. The handler
                // seeing false shows that FireSettingsChanged rereads before it raises.
                Assert.True(settings.LocalSymbolsInBold);
                settings.FireSettingsChanged();
                Assert.False(seen);
            }
            finally
            {
                settings.OnSettingsChanged -= handler;
            }
        }

        [Fact]
        public unsafe void InitRaisesOnlyWhenAttachedToVersion15OrLater()
        {
            IVaService* service = VaManagedService.Get().Settings.Service;
            var settings = new VaSettings();
            int raised = 0;
            settings.OnSettingsChanged += (s, e) => raised++;

            settings.Init(null);
            NativeEngine.Settings["IdeVersion"] = 14u;
            settings.Init(service);
            // Neither a null service nor IdeVersion 14 raises the event; 15 raises it once.
            Assert.Equal(0, raised);

            NativeEngine.Settings["IdeVersion"] = 15u;
            settings.Init(service);
            Assert.Equal(1, raised);
        }

        [Fact]
        public unsafe void ShutdownKeepsTheCachedValues()
        {
            var settings = new VaSettings();
            settings.Init(VaManagedService.Get().Settings.Service);
            settings.Shutdown();

            Assert.False(settings.IsAttachedToVA());
            // Shutdown detaches but keeps the cached values, while GetDwordSetting returns the
            // given default 7 rather than the cached 17.
            Assert.Equal(17, settings.IdeVersion);
            Assert.True(settings.EnableShaderSupport);
            Assert.Equal(7u, settings.GetDwordSetting("IdeVersion", 7u));
        }

        [Fact]
        public void BuildOutputLineIsAnsweredThroughTheTable()
        {
            int start = 0, end = 0;
            bool coloured = false;
            string line = "main.cpp(3): error C2065: 'x': undeclared identifier";
            // start lands on "error" and end at the line's length; a line with no error gives
            // false.
            Assert.True(VaManagedService.Get().ColourBuildOutputLine(line, ref start, ref end, ref coloured));
            Assert.True(coloured);
            Assert.Equal(line.IndexOf("error"), start);
            Assert.Equal(line.Length, end);

            Assert.False(VaManagedService.Get().ColourBuildOutputLine("Build started", ref start, ref end, ref coloured));
        }
    }
}
