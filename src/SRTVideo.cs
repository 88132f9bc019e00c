/*
 * Plays a VideoClip through a VideoPlayer it builds at runtime and ties subtitle timing to that
 * playback. Start creates a hidden child object holding the player and an AudioSource, sends audio
 * track 0 to that source, and prepares the clip. The clip plays once preparation completes. When
 * playback starts, the linked SubtitleDisplayer is unpaused so its clock begins counting. When the
 * end is reached, the serialized UnityEvent fires and then the OnVideoComplete hook.
 */
#region

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

#endregion

namespace solvalia
{
    public class SRTVideo : MonoBehaviour
    {
        [SerializeField,Tooltip("재생할 비디오 클립")]
        private VideoClip videoClip;

        [SerializeField,Tooltip("화면 비율")]
        private VideoAspectRatio ratio;

        [SerializeField,Tooltip("비디오 화면을 텍스쳐로 저장할 탓겟")]
        private RenderTexture targetTexture;

        [SerializeField,Tooltip("자막 디스플레이")]
        private SubtitleDisplayer subtitleDisplayer;

        [SerializeField,Tooltip("비디오 재생 완료 이벤트")]
        private UnityEvent eventComplete;

        // Use this for initialization
        void Start()
        {
            if (videoClip != null)
            {
                // The player sits on a child of this object that is hidden from the Hierarchy and
                // Inspector, so it is destroyed along with this object.
                var videoObject = new GameObject("video", typeof (VideoPlayer));
                videoObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                videoObject.transform.parent = transform;

                var source = videoObject.AddComponent<AudioSource>();
                source.playOnAwake = false;

                var videoPlayer = videoObject.GetComponent<VideoPlayer>();

                videoPlayer.playOnAwake = false;
                videoPlayer.clip = videoClip;
                videoPlayer.targetTexture = targetTexture;
                videoPlayer.aspectRatio = ratio;
                videoPlayer.playOnAwake = true;
                videoPlayer.isLooping = false;
                // With output mode set to AudioSource, track 0 is enabled and routed to the source
                // created above.
                videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                videoPlayer.EnableAudioTrack(0, true);
                videoPlayer.SetTargetAudioSource(0, source);
                videoPlayer.loopPointReached += CompleteVideo;
                videoPlayer.started += VideoStart;
                // Play is called only after Prepare has finished loading the clip.
                videoPlayer.prepareCompleted += v => v.Play();
                videoPlayer.Prepare();
            }
            else
            {
                Debug.LogWarning("VideoClip is empty");
            }
        }

        private void CompleteVideo(VideoPlayer player)
        {
            if (eventComplete != null)
            {
                eventComplete.Invoke();
            }

            OnVideoComplete();
        }

        private void VideoStart(VideoPlayer player)
        {
            if (subtitleDisplayer != null)
            {
                // The displayer starts paused, so subtitle time counts from when playback actually
                // starts rather than from scene load.
                subtitleDisplayer.Pause = false;
            }
            else
            {
                Debug.LogWarning("Not found subtitleDisplayer");
            }

            OnVideoStart();
        }

        /// <summary>
        /// The displayer's clock is not reset, so the new file is read from the time already
        /// elapsed.
        /// </summary>
        public void SetSubtitle(TextAsset srtTextAsset)
        {
            if (subtitleDisplayer != null)
            {
                subtitleDisplayer.SetSubtitle(srtTextAsset);
            }
            else
            {
                Debug.LogWarning("Not found subtitleDisplayer");
            }
        }

        protected virtual void OnVideoStart()
        {
            
        }

        protected virtual void OnVideoComplete()
        {
            
        }
    }
}
