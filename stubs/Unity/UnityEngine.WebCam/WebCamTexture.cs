// Stand-in for UnityEngine's WebCamTexture, WebCamDevice and Resolution: the device is a plain
// stand-in with a front and a back camera (hosts may change WebCamTexture.Installed); a playing
// texture delivers a generated image (a per-camera tint, a gradient and a bar moving each frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct WebCamDevice
    {
        public WebCamDevice(string name, bool isFrontFacing, Resolution[] availableResolutions)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
            this.availableResolutions = availableResolutions;
        }

        public string name { get; }
        public bool isFrontFacing { get; }
        public Resolution[] availableResolutions { get; }
    }

    public sealed class WebCamTexture : Texture
    {
        static Resolution[] Modes() => new[]
        {
            new Resolution { width = 640, height = 480, refreshRate = 30 },
            new Resolution { width = 1280, height = 720, refreshRate = 30 },
            new Resolution { width = 1920, height = 1080, refreshRate = 30 },
        };

        /// <summary>The cameras of this device, in the order WebCamTexture.devices gives them.</summary>
        public static readonly List<WebCamDevice> Installed = new List<WebCamDevice>
        {
            new WebCamDevice("Front Camera", true, Modes()),
            new WebCamDevice("Back Camera", false, Modes()),
        };

        public static WebCamDevice[] devices => Installed.ToArray();

        WebCamDevice device;
        Resolution mode;
        int frames;
        bool firstFrame;

        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            width = height = 16;
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Starts the camera named deviceName (the first camera when empty) in its mode nearest the requested size.</summary>
        public void Play()
        {
            if (isPlaying) return;
            WebCamDevice[] all = devices;
            if (all.Length == 0) { Debug.LogError("WebCamTexture: no camera on this device."); return; }
            if (string.IsNullOrEmpty(deviceName)) device = all[0];
            else if (all.Any(d => d.name == deviceName)) device = all.First(d => d.name == deviceName);
            else { Debug.LogError("Could not find the webcam device \"" + deviceName + "\"."); return; }
            Resolution[] modes = device.availableResolutions ?? Modes();
            mode = modes.OrderBy(m => Math.Abs(m.width * m.height - requestedWidth * requestedHeight)).First();
            isPlaying = true;
            firstFrame = false;
            Player.FrameUpdate -= Tick;
            Player.FrameUpdate += Tick;
        }

        /// <summary>Stops the camera; width and height are 16 again until the next first frame, as in Unity.</summary>
        public void Stop()
        {
            isPlaying = false;
            Player.FrameUpdate -= Tick;
            firstFrame = false;
            width = height = 16;
        }

        void Tick()
        {
            if (!isPlaying) return;
            firstFrame = true;
            width = mode.width;
            height = mode.height;
            frames++;
        }

        /// <summary>The current frame: a generated image, bottom row first as Unity gives it.</summary>
        public Color32[] GetPixels32()
        {
            var result = new Color32[width * height];
            if (!firstFrame) return result;
            byte tint = device.isFrontFacing ? (byte)200 : (byte)60;
            int bar = frames * 4 % width;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y * width + x] = Math.Abs(x - bar) < 4
                        ? new Color32(255, 255, 255, 255)
                        : new Color32((byte)(x * 255 / width), (byte)(y * 255 / height), tint, 255);
            return result;
        }
    }
}
