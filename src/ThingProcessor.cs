/*
 * Queues input/output pairs from the main thread and processes them on one background thread in
 * the order they were added. The main thread's Update then finalises each result and raises
 * sigThingProcessed. Two auto-reset events pace the hand-off. _inputWait wakes the worker when
 * input arrives. _processedWait holds the worker after each item until the main thread has
 * finalised it, so at most one processed item waits at a time. Start must run before Update or
 * Flush touch the thread. Stop and script reload end the thread.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

#endregion

public abstract class ThingProcessor<TInput, TOutput> : IThingProcessor, IScriptReloadListener {
    public Action<TInput, TOutput> sigThingProcessed;

    /// <summary>
    /// Guarded by a lock on the list itself. The worker takes from index 0.
    /// </summary>
    protected List<KeyValuePair<TInput, TOutput>> inputThings = new List<KeyValuePair<TInput, TOutput>>();
    /// <summary>
    /// Single hand-off slot that the worker writes and the main thread reads. It is meaningful only
    /// while _readyForFinalising is true.
    /// </summary>
    KeyValuePair<TInput, TOutput> _processedThing = new KeyValuePair<TInput, TOutput>();

    AutoResetEvent _inputWait = new AutoResetEvent(false);
    AutoResetEvent _processedWait = new AutoResetEvent(false);

    /// <summary>
    /// True from the moment the worker takes an item until its loop comes round again. Flush waits
    /// on it.
    /// </summary>
    volatile bool _processingActive = false;
    volatile bool _readyForFinalising;

    Thread _thread;
    volatile bool _isRunning;

    string _name;

    protected ThingProcessor(string name) {
        _name = name;
    }

    public bool IsRunning { get { return _isRunning; } }
    public int InputThingsCount {
        get {
            int count = 0;
            lock (inputThings) {
                count = inputThings.Count;
            }
            return count;
        }
    }

    public virtual void Reset() {
    }

    public virtual void Start() {
        Reset();

        // Clearing both events keeps stale signals from a previous run from waking the new thread,
        // and an item a stopped run left unfinalised is not finalised by the new one.
        _inputWait.Reset();
        _processedWait.Reset();
        _readyForFinalising = false;

        _isRunning = true;
        _thread = new Thread(SafeProcessThings);
        _thread.Priority = System.Threading.ThreadPriority.BelowNormal;
        _thread.IsBackground = true;
        _thread.Start();
    }

    public void Update() {
        FinalizeThings();
    }

    private void FinalizeThings() {
        // FinalizeThing can return false to retry on a later Update. Meanwhile the worker stays
        // blocked on this item.
        if (_readyForFinalising && FinalizeThing(_processedThing.Key, _processedThing.Value)) {
            // Switch to new data
            KeyValuePair<TInput, TOutput> processedThing = _processedThing;
            _readyForFinalising = false;

            // Let the code do its thing
            if (sigThingProcessed != null) {
                sigThingProcessed(processedThing.Key, processedThing.Value);
            }

            // The worker is released only after the flag is cleared. Otherwise its next item could
            // be marked ready and then have that mark wiped.
            _processedWait.Set();
        }
    }

    public bool Flush() {
        // Pumps finalisation while waiting, because the worker cannot move past an item until that
        // item is finalised. Returns whether the thread is still alive.
        while ((InputThingsCount > 0 || _processingActive) && _thread.IsAlive) {
            _thread.Join(1);
            FinalizeThings();
        }

        return _thread.IsAlive;
    }

    public void Stop() {
        _isRunning = false;

        if (_thread != null) {
            Debug.Log("STOPPING " + _name);

            // Both events are set so that a worker blocked in either wait wakes, sees _isRunning
            // false and leaves. Abort runs if the worker has not ended within one second.
            _inputWait.Set();
            _processedWait.Set();
            _thread.Join(1000);
            if (_thread.IsAlive) {
                _thread.Abort();
            }
        }
    }

    public void OnScriptReload() {
        if (_isRunning) {
            Stop();
        }
    }

    public void AddInputThing(TInput inputThing, TOutput outputThing) {
        lock (inputThings) {
            inputThings.Add(new KeyValuePair<TInput, TOutput>(inputThing, outputThing));
            _inputWait.Set();
        }
    }

    protected void SafeProcessThings() {
        try {
            ProcessThings();
        }
        catch (Exception e) {
            // Any exception from processing is logged and ends the worker thread.
            Debug.LogError(e.ToString());
        }
    }

    protected void ProcessThings() {
        do {
            _processingActive = false;

            if (!_isRunning) {
                break;
            }

            // When items are already queued, the wait is skipped and the event is cleared. This
            // keeps signals from those adds from causing an extra pass with nothing to take.
            if (InputThingsCount == 0) {
                _inputWait.WaitOne();
            }
            else {
                _inputWait.Reset();
            }

            if (!_isRunning) {
                break;
            }

            if (inputThings.Count == 0) {
                Debug.LogErrorFormat("ThingProcessor was asked to process, but NOTHING THERE! {0}", _name);
            }
            else {
                _processingActive = true;

                KeyValuePair<TInput, TOutput> inputThing;
                lock (inputThings) {
                    inputThing = inputThings[0];
                    inputThings.RemoveAt(0);
                }

                ProcessThing(inputThing.Key, inputThing.Value);
                // The slot is filled before the ready flag is raised, so the main thread does not
                // read a stale pair.
                _processedThing = inputThing;
                _readyForFinalising = true;

                // Blocks until the main thread finalises this item or Stop sets the event.
                _processedWait.WaitOne();
            }

        } while (_isRunning);
    }

    /// <summary>
    /// Process a thing on a background thread.
    /// </summary>
    /// <param name="inputThing">Data to process</param>
    /// <param name="outputThing">Output data</param>
    /// <returns>True</returns>
    protected abstract bool ProcessThing(TInput inputThing, TOutput outputThing);

    /// <summary>
    /// This call is used to Finalize a thing on the main thread.
    /// </summary>
    /// <param name="inputThing">Input Thing</param>
    /// <param name="outputThing">Output Thing</param>
    /// <returns>True</returns>
    protected virtual bool FinalizeThing(TInput inputThing, TOutput outputThing) {
        // Finalises at once by default. An override can return false to defer.
        return true;
    }
}
