// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip, VideoSource): no decoding and no download;
// a clip of known length plays on simulated time (Player.FrameUpdate) and raises loopPointReached at
// its end. The length of URL content is VideoPlayer.DefaultLength.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    /// <summary>A video asset: hosts make one with its name and length.</summary>
    public sealed class VideoClip : Object
    {
        public VideoClip(string name, double length, double frameRate = 30)
        {
            this.name = name;
            this.length = length;
            this.frameRate = frameRate;
        }

        public double length { get; }
        public double frameRate { get; }
    }

    public sealed class VideoPlayer : Behaviour, IActivation
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Length in seconds of URL content.</summary>
        public static double DefaultLength = 5;

        const double UrlFrameRate = 30;
        bool prepared;
        double contentLength, contentFrameRate;
        string _url;
        VideoClip _clip;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        /// <summary>Setting other content stops the player (Play starts the new content).</summary>
        public string url { get => _url; set { if (value != _url) { Stop(); _url = value; } } }
        public VideoClip clip { get => _clip; set { if (!ReferenceEquals(value, _clip)) { Stop(); _clip = value; } } }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => prepared ? contentLength : 0;
        public long frame => prepared ? (long)Math.Floor(time * contentFrameRate) : -1;

        /// <summary>Raised when playback reaches the end of the content.</summary>
        public event EventHandler loopPointReached;

        bool HasContent => source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null;

        void IActivation.OnActivated()
        {
            if (HasContent) Play();
        }

        /// <summary>Starts playback of the source's content (its length read when it starts).</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("VideoPlayer.Play: the VideoPlayer is disabled or inactive.");
                return;
            }
            if (!HasContent)
            {
                Debug.LogWarning("VideoPlayer.Play: no content (source " + source + ").");
                return;
            }
            if (!prepared)
            {
                bool fromUrl = source == VideoSource.Url;
                contentLength = fromUrl ? DefaultLength : clip.length;
                contentFrameRate = fromUrl ? UrlFrameRate : clip.frameRate;
                prepared = true;
            }
            if (isPlaying) return;
            if (time >= contentLength) time = 0;
            isPlaying = true;
            Player.FrameUpdate -= Tick;
            Player.FrameUpdate += Tick;
        }

        /// <summary>Stops playback, goes back to the start and releases the content.</summary>
        public void Stop()
        {
            isPlaying = false;
            prepared = false;
            time = 0;
            Player.FrameUpdate -= Tick;
        }

        void Tick()
        {
            if (destroyed || gameObject == null || !isActiveAndEnabled)
            {
                // Unity stops a VideoPlayer that is disabled, deactivated or destroyed.
                Stop();
                return;
            }
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < contentLength) return;
            time = contentLength;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
