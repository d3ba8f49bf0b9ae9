// Stand-in for the WebRTC video-call package (Byn.Awrtc): calls live in this process only. Two calls
// on the same address are connected; messages and camera frames (size and pixels) sent by one side
// reach the other side on its next Update, which raises them through CallEvent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Byn.Awrtc
{
    public enum CallEventType
    {
        CallAccepted,
        CallEnded,
        Message,
        FrameUpdate
    }

    public class CallEventArgs : EventArgs
    {
        public CallEventType Type { get; }

        public CallEventArgs(CallEventType type)
        {
            Type = type;
        }
    }

    public class MessageEventArgs : CallEventArgs
    {
        public string Content { get; }

        public MessageEventArgs(string content, bool reliable) : base(CallEventType.Message)
        {
            Content = content;
        }
    }

    public class FrameUpdateEventArgs : CallEventArgs
    {
        public int Width { get; }
        public int Height { get; }
        /// <summary>Bottom row first, as Texture2D keeps them.</summary>
        public Color32[] Pixels { get; }

        public FrameUpdateEventArgs(int width, int height, Color32[] pixels) : base(CallEventType.FrameUpdate)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }
    }

    public delegate void CallEventHandler(object sender, CallEventArgs args);

    public interface ICall : IDisposable
    {
        event CallEventHandler CallEvent;
        /// <summary>Joins the address: connects to the call waiting there, or waits there for the next one.</summary>
        void Call(string address);
        /// <summary>Sends a text message to the connected side; dropped while not connected.</summary>
        void Send(string message, bool reliable = true);
        /// <summary>Sends a camera frame to the connected side; dropped while not connected.</summary>
        void SendFrame(int width, int height, Color32[] pixels);
        /// <summary>Raises the events received since the last update; call it every frame.</summary>
        void Update();
    }

    public class UnityCallFactory
    {
        public static UnityCallFactory Instance { get; } = new UnityCallFactory();

        public ICall Create()
        {
            return new LocalCall();
        }
    }

    /// <summary>A call inside this process, paired with the other call on the same address.</summary>
    sealed class LocalCall : ICall
    {
        static readonly Dictionary<string, LocalCall> waiting = new Dictionary<string, LocalCall>();

        readonly Queue<CallEventArgs> events = new Queue<CallEventArgs>();
        LocalCall peer;
        string address;
        bool disposed;

        public event CallEventHandler CallEvent;

        public void Call(string address)
        {
            if (waiting.TryGetValue(address, out LocalCall other) && other != this)
            {
                waiting.Remove(address);
                peer = other;
                other.peer = this;
                other.events.Enqueue(new CallEventArgs(CallEventType.CallAccepted));
                events.Enqueue(new CallEventArgs(CallEventType.CallAccepted));
            }
            else
            {
                this.address = address;
                waiting[address] = this;
            }
        }

        public void Send(string message, bool reliable = true)
        {
            peer?.events.Enqueue(new MessageEventArgs(message, reliable));
        }

        public void SendFrame(int width, int height, Color32[] pixels)
        {
            peer?.events.Enqueue(new FrameUpdateEventArgs(width, height, pixels));
        }

        public void Update()
        {
            // A handler may dispose the call; the remaining events are then dropped.
            while (!disposed && events.Count > 0)
            {
                CallEvent?.Invoke(this, events.Dequeue());
            }
        }

        /// <summary>Leaves the call: the other side gets CallEnded on its next update.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (address != null && waiting.TryGetValue(address, out LocalCall self) && self == this)
            {
                waiting.Remove(address);
            }
            if (peer != null)
            {
                peer.peer = null;
                peer.events.Enqueue(new CallEventArgs(CallEventType.CallEnded));
                peer = null;
            }
            events.Clear();
        }
    }
}
