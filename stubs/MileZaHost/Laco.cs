// Stands in for the Android phone's main (UI) thread: one loop on its own thread that runs posted work and
// timers in order, is the SynchronizationContext of the app's awaits, and tells when the app has settled.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace MileZaHost;

sealed class Laco : SynchronizationContext
{
    readonly BlockingCollection<Action> fila = new();
    readonly List<(DateTime quando, Action acao)> timers = new();
    readonly Thread thread;
    int pendentes, ocupados;

    public Laco()
    {
        thread = new Thread(Rodar) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool NoLaco => Thread.CurrentThread == thread;

    public Func<bool> Aguardando { get; set; } = () => false;

    void Rodar()
    {
        SetSynchronizationContext(this);
        while (!fila.IsAddingCompleted)
        {
            Action acao = null;
            lock (timers)
            {
                var i = timers.FindIndex(t => t.quando <= DateTime.UtcNow);
                if (i >= 0) { acao = timers[i].acao; timers.RemoveAt(i); Interlocked.Increment(ref ocupados); }
            }
            if (acao == null)
            {
                DateTime proximo;
                lock (timers) proximo = timers.Count == 0 ? DateTime.UtcNow.AddMilliseconds(50) : timers.Min(t => t.quando);
                var espera = Math.Clamp((int)(proximo - DateTime.UtcNow).TotalMilliseconds, 0, 50);
                try { if (!fila.TryTake(out acao, espera)) continue; }
                catch (InvalidOperationException) { return; }
            }
            // A throwing action is printed and the loop keeps running, where an unhandled
            // exception on Android's main thread ends the app.
            try { acao(); }
            catch (Exception e) { Console.WriteLine($"[erro] {e.GetType().Name}: {e.Message}"); }
            finally { Interlocked.Decrement(ref ocupados); }
        }
    }

    public void Postar(Action acao)
    {
        Interlocked.Increment(ref ocupados);
        try { fila.Add(acao); } catch (InvalidOperationException) { Interlocked.Decrement(ref ocupados); }
    }

    public void Timer(TimeSpan intervalo, Func<bool> callback)
    {
        lock (timers) timers.Add((DateTime.UtcNow + intervalo, () => { if (callback()) Timer(intervalo, callback); }));
    }

    public T Invocar<T>(Func<T> f)
    {
        if (NoLaco) return f();
        ObjectDisposedException.ThrowIf(fila.IsAddingCompleted, this);
        T r = default;
        ExceptionDispatchInfo erro = null;
        using var feito = new ManualResetEventSlim();
        Postar(() =>
        {
            try { r = f(); }
            catch (Exception e) { erro = ExceptionDispatchInfo.Capture(e); }
            finally { feito.Set(); }
        });
        feito.Wait();
        erro?.Throw();
        return r;
    }

    // Settled: nothing queued or running, no timer due within the horizon, and no async method still
    // running unless it awaits the user (an open alert).
    public bool Ocioso(TimeSpan horizonte)
    {
        if (Volatile.Read(ref ocupados) > 0) return false;
        lock (timers) if (timers.Any(t => t.quando <= DateTime.UtcNow + horizonte)) return false;
        return Volatile.Read(ref pendentes) == 0 || Aguardando();
    }

    public void Parar() => fila.CompleteAdding();

    public override void Post(SendOrPostCallback d, object state) => Postar(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invocar(() => { d(state); return 0; });

    public override void OperationStarted() => Interlocked.Increment(ref pendentes);

    public override void OperationCompleted() => Interlocked.Decrement(ref pendentes);

    public override SynchronizationContext CreateCopy() => this;
}
