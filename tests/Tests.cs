/*
 * Unit tests for the subtitle parser and for the displayer and video components, run on the stub
 * engine. Each test gets a new instance with its own log and "scene" object. Components are added
 * to the scene and their serialized fields are filled by reflection. Run then steps the engine in
 * frames of 0.1 s, and the test checks the recorded texts, the calls and the console output. The
 * engine's object list and clock are static and shared by all tests, so Dispose must take this
 * test's scene back out.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

#endregion

// The engine's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solvalia.Tests
{
    public class RecordingDisplayer : SubtitleDisplayer
    {
        public readonly List<string> Texts = new List<string>();

        protected override void SubtitleText(string subtitle)
        {
            Texts.Add(subtitle);
        }
    }

    public class RecordingVideo : SRTVideo
    {
        public readonly List<string> Calls = new List<string>();

        protected override void OnVideoStart()
        {
            Calls.Add("start");
        }

        protected override void OnVideoComplete()
        {
            Calls.Add("complete");
        }
    }

    public class Tests : IDisposable
    {
        /// <summary>
        /// Two blocks: "Hello" from 1 s to 2 s and "World" from 3 s to 4.5 s. The timings in the
        /// tests below are counted against these values.
        /// </summary>
        private const string Srt =
            "1\r\n00:00:01,000 --> 00:00:02,000\r\nHello\r\n\r\n2\r\n00:00:03,000 --> 00:00:04,500\r\nWorld\r\n";

        private readonly StringWriter log = new StringWriter();
        private readonly GameObject scene = new GameObject("scene");

        public Tests()
        {
            // The stub Debug writes its warnings and errors to the console, so this redirect lets
            // tests assert on them through log.
            Console.SetOut(log);
        }

        public void Dispose()
        {
            // Destroy also removes the children parented to the scene, such as the "video" object
            // an SRTVideo creates. Without this, their components would keep getting Start and
            // Update in later tests' frames.
            Object.Destroy(scene);
        }

        /// <summary>
        /// Each frame adds 0.1 s to Time.deltaTime's sum, so 20 frames advance about 2 s.
        /// </summary>
        private static void Run(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                Engine.Frame(0.1f);
            }
        }

        private RecordingDisplayer AddDisplayer(TextAsset subtitle)
        {
            var displayer = scene.AddComponent<RecordingDisplayer>();
            // SetField walks up base classes, so it can reach a field declared on
            // SubtitleDisplayer rather than on the recording subclass.
            Engine.SetField(displayer, "Subtitle", subtitle);
            return displayer;
        }

        private RecordingVideo AddVideo(VideoClip clip, SubtitleDisplayer displayer)
        {
            var video = scene.AddComponent<RecordingVideo>();
            Engine.SetField(video, "videoClip", clip);
            Engine.SetField(video, "subtitleDisplayer", displayer);
            return video;
        }

        #region Parser

        [Fact]
        public void ParsesBlocksSkippingStrayLinesAndKeepsTheLastBlock()
        {
            var parser = new SRTParser(new TextAsset(
                "stray\r\n\r\n7\r\n00:01:02,500 --> 00:01:05,000\r\nHi\r\n\r\n8\r\n00:01:06,000 --> 00:01:07,000\r\nLast"));

            // 00:01:02,500 is 62.5 s. So 63 falls inside block 7, and the stray first line does
            // not stop parsing. The last block has no trailing line break and is still read.
            var block = parser.GetForTime(63);
            Assert.Equal(7, block.Index);
            Assert.Equal(62.5, block.From);
            Assert.Equal(65, block.To);
            Assert.Equal("Hi", block.Text);
            Assert.Equal("Last", parser.GetForTime(66).Text);
        }

        [Fact]
        public void LoadsByResourcePathAndLogsAMissingOne()
        {
            Directory.CreateDirectory("Resources");
            File.WriteAllText("Resources/subtitles.srt", Srt);

            // The stub resolves "subtitles" to Resources/subtitles.srt under the working
            // directory, whatever its extension. A name with no file yields a null asset, which
            // the parser is expected to log.
            Assert.Equal("Hello", new SRTParser("subtitles").GetForTime(1).Text);
            Assert.Null(new SRTParser("missing").GetForTime(1));
            Assert.Contains("Subtitle file is null", log.ToString());
        }

        [Fact]
        public void GetForTimeGivesTheSharedBlankBetweenBlocksAndNullAfterTheLast()
        {
            var parser = new SRTParser(new TextAsset(Srt));

            // Assert.Same checks the very same Blank instance, not just an empty block. At 2 s,
            // Hello's end, Blank is expected, so a block's end time is not part of it. At 4.5 s,
            // the last block's end, null is expected.
            Assert.Same(SubtitleBlock.Blank, parser.GetForTime(0.5f));
            Assert.Equal("Hello", parser.GetForTime(1).Text);
            Assert.Same(SubtitleBlock.Blank, parser.GetForTime(2));
            Assert.Equal("World", parser.GetForTime(3).Text);
            Assert.Null(parser.GetForTime(4.5f));
        }

        [Fact]
        public void ReadsLfFilesAndJoinsTextLinesWithALineBreak()
        {
            var parser = new SRTParser(new TextAsset("1\n00:00:01,000 --> 00:00:02,000\nHello\nWorld\n"));
            Assert.Equal("Hello\nWorld", parser.GetForTime(1).Text);
        }

        [Fact]
        public void GetForTimeDropsEveryBlockEndedBeforeAJump()
        {
            Assert.Null(new SRTParser(new TextAsset(Srt)).GetForTime(5));
        }

        #endregion

        #region Components

        [Fact]
        public void DisplayerStartsPausedThenPushesTextWhenTheBlockChanges()
        {
            var displayer = AddDisplayer(new TextAsset(Srt));
            Run(20);
            Assert.Empty(displayer.Texts);

            displayer.Pause = false;
            Run(50);
            // 20 paused frames push nothing. After that, texts are pushed only on a change: blank
            // before 1 s, Hello, the blank gap, World, then an empty text after the last block.
            Assert.Equal(new[] { "", "Hello", "", "World", "" }, displayer.Texts.GetRange(0, 5));

            AddDisplayer(null);
            // The displayer with no file reports on its Start, which runs in this next frame.
            Run(1);
            Assert.Contains("Srt TextAssets is null", log.ToString());
        }

        [Fact]
        public void ApplicationPauseStopsTheClockUntilResumed()
        {
            var displayer = AddDisplayer(new TextAsset(Srt));
            displayer.Pause = false;
            Run(5);
            Engine.ApplicationPause(true);
            Run(30);
            // 5 frames reach 0.5 s, before Hello. The 30 paused frames add nothing, so the clock
            // did not run.
            Assert.Equal(new[] { "" }, displayer.Texts);

            Engine.ApplicationPause(false);
            Run(6);
            // 0.5 s plus 6 frames is 1.1 s, past Hello's start at 1 s.
            Assert.Equal(new[] { "", "Hello" }, displayer.Texts);
        }

        [Fact]
        public void VideoPlaysIntoItsTextureAndDrivesTheSubtitles()
        {
            var displayer = AddDisplayer(new TextAsset(Srt));
            var clip = new VideoClip(2);
            var video = AddVideo(clip, displayer);
            var texture = new RenderTexture();
            var eventComplete = new UnityEvent();
            eventComplete.AddListener(() => video.Calls.Add("listener"));
            Engine.SetField(video, "targetTexture", texture);
            Engine.SetField(video, "ratio", VideoAspectRatio.FitInside);
            Engine.SetField(video, "eventComplete", eventComplete);
            // This single frame runs Start on both components. The video's Start creates the child
            // and plays it, and the stub raises started at once, so "start" is already recorded.
            Run(1);

            var child = GameObject.Find("video");
            var player = child.GetComponent<VideoPlayer>();
            Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, child.hideFlags);
            Assert.Same(scene.transform, child.transform.parent);
            Assert.Same(clip, player.clip);
            Assert.Same(texture, player.targetTexture);
            Assert.Equal(VideoAspectRatio.FitInside, player.aspectRatio);
            Assert.False(player.isLooping);
            Assert.Equal(VideoAudioOutputMode.AudioSource, player.audioOutputMode);
            Assert.True(player.IsAudioTrackEnabled(0));
            Assert.Same(child.GetComponent<AudioSource>(), player.GetTargetAudioSource(0));
            Assert.False(displayer.Pause);
            Assert.Equal(new[] { "start" }, video.Calls);

            // The child was created during frame 1, so its player first updates in frame 2. It
            // reaches the 2 s clip end about 20 frames later, well within 30. The listener is
            // expected before the OnVideoComplete override.
            Run(30);
            Assert.Equal(new[] { "start", "listener", "complete" }, video.Calls);
            Assert.Contains("Hello", displayer.Texts);
        }

        [Fact]
        public void VideoWarnsWithoutClipOrDisplayer()
        {
            var noClip = AddVideo(null, null);
            Run(1);
            Assert.Contains("VideoClip is empty", log.ToString());
            // With no clip, no "video" child is created.
            Assert.Null(GameObject.Find("video"));

            noClip.SetSubtitle(new TextAsset(Srt));
            Assert.Contains("Not found subtitleDisplayer", log.ToString());

            // Clearing the log makes the next assertion see a fresh warning and not the one from
            // the clip-less video.
            log.GetStringBuilder().Clear();
            var noDisplayer = AddVideo(new VideoClip(1), null);
            Run(1);
            Assert.Contains("Not found subtitleDisplayer", log.ToString());
            // A missing displayer only warns: the video still starts.
            Assert.Equal(new[] { "start" }, noDisplayer.Calls);
        }

        [Fact]
        public void SetSubtitleReadsTheNewFileFromTheCurrentTime()
        {
            var displayer = AddDisplayer(null);
            var video = AddVideo(new VideoClip(6), displayer);
            Run(25);
            video.SetSubtitle(new TextAsset(Srt));
            Run(10);
            // The new file arrives after about 2.4 s, when Hello (1–2 s) is already over. So only
            // the blank and then World, from 3 s, are pushed.
            Assert.Equal(new[] { "", "World" }, displayer.Texts);
        }

        #endregion
    }
}
