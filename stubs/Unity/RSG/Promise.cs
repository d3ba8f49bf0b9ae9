// Stand-in for RSG's C# promises (the "C-Sharp-Promise" package Proyecto26 returns): a promise is
// resolved or rejected once; Then/Catch handlers run synchronously when it settles (or at once when it
// already has); an exception thrown by a handler rejects the promise that handler returned, so it
// reaches the next Catch. A rejection that no handler takes is reported like an exception thrown in a
// frame (Player.Exceptions and the log) instead of being dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RSG
{
    public enum PromiseState { Pending, Rejected, Resolved }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);
        IPromise<PromisedT> Catch(Action<Exception> onRejected);
    }

    /// <summary>Settlement shared by both promise kinds: state, the rejection, and the waiting handlers.</summary>
    public abstract class PromiseBase
    {
        readonly List<Action> waiting = new List<Action>();
        protected Exception rejection;
        public PromiseState CurState { get; private set; }

        protected void Settle(PromiseState state, Exception error)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("A promise can only be settled once, it is already " + CurState);
            CurState = state;
            rejection = error;
            if (state == PromiseState.Rejected && waiting.Count == 0) Player.Report(error);
            var handlers = waiting.ToArray();
            waiting.Clear();
            foreach (Action handler in handlers) handler();
        }

        protected void OnSettled(Action handler)
        {
            if (CurState == PromiseState.Pending) waiting.Add(handler); else handler();
        }

        /// <summary>Runs a handler; its exception rejects the chained promise.</summary>
        protected static void Run(Action handler, Promise next)
        {
            try { handler(); }
            catch (Exception e) { next.Reject(e); return; }
            next.Resolve();
        }
    }

    public class Promise : PromiseBase, IPromise
    {
        public void Resolve() => Settle(PromiseState.Resolved, null);
        public void Reject(Exception ex) => Settle(PromiseState.Rejected, ex ?? new Exception("Rejected with no exception"));

        public IPromise Then(Action onResolved)
        {
            var next = new Promise();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Resolved) Run(onResolved, next); else next.Reject(rejection);
            });
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Rejected) Run(() => onRejected(rejection), next); else next.Resolve();
            });
            return next;
        }
    }

    public class Promise<PromisedT> : PromiseBase, IPromise<PromisedT>
    {
        PromisedT value;

        public void Resolve(PromisedT value)
        {
            this.value = value;
            Settle(PromiseState.Resolved, null);
        }

        public void Reject(Exception ex) => Settle(PromiseState.Rejected, ex ?? new Exception("Rejected with no exception"));

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Resolved) Run(() => onResolved(value), next); else next.Reject(rejection);
            });
            return next;
        }

        public IPromise<PromisedT> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<PromisedT>();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Resolved) { next.Resolve(value); return; }
                try { onRejected(rejection); }
                catch (Exception e) { next.Reject(e); return; }
                next.Resolve(default);
            });
            return next;
        }
    }
}
