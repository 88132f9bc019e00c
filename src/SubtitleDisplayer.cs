/*
 * Advances a subtitle clock each frame and hands the current text to a subclass through
 * SubtitleText. Time accumulates only while neither Pause nor the application pause flag is set,
 * and the parser is queried with that running total. Text is pushed only when the returned block
 * differs by reference, so the shared Blank clears the text once per gap. Once the track is
 * exhausted, an empty string is sent every frame.
 */
#region

using UnityEngine;

#endregion

namespace solvalia
{
    public abstract class SubtitleDisplayer : MonoBehaviour
    {
        [SerializeField]
        private TextAsset Subtitle;

        private bool applicationPause;
        private float elapsed;
        private SRTParser parser;
        private SubtitleBlock currentSubtitle;

        public bool Pause { get; set; }

        public SubtitleDisplayer()
        {
            // Starts paused, so elapsed stays at zero until something, such as the video start
            // callback, clears Pause.
            Pause = true;
        }

        void Start()
        {
            SetSubtitle(Subtitle);
        }

        private void Update()
        {
            if (!applicationPause && !Pause)
            {
                Process(Time.deltaTime);
            }
        }

        private void Process(float delta)
        {
            elapsed += delta;

            if (parser == null)
            {
                return;
            }

            var st = parser.GetForTime(elapsed);
            if (st != null)
            {
                if (!st.Equals(currentSubtitle))
                {
                    currentSubtitle = st;
                    SubtitleText(currentSubtitle.Text);
                }
            }
            else
            {
                SubtitleText(string.Empty);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            applicationPause = pauseStatus;
        }

        internal void SetSubtitle(TextAsset textAsset)
        {
            if (textAsset != null)
            {
                parser = new SRTParser(textAsset);
            }
            else
            {
                Debug.LogError("Srt TextAssets is null");
            }
        }

        protected abstract void SubtitleText(string subtitle);
    }
}
