// Stand-in for the Android phone: its main (UI) thread, the dispatcher the app's code runs on.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace PriratroHost;

sealed class Laco : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(Action, bool)> fila = new();
    readonly Thread fio;
    int operacoes, pendentes;
    public Action<Exception> AoFalhar;

    public Laco()
    {
        fio = new Thread(Rodar) { IsBackground = true, Name = "telefone" };
        fio.Start();
    }

    void Rodar()
    {
        SetSynchronizationContext(this);
        // The phone's language and region.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new("pt-BR");
        foreach (var (acao, conta) in fila.GetConsumingEnumerable())
        {
            try { acao(); }
            catch (Exception e) { AoFalhar?.Invoke(e); }
            finally { if (conta) Interlocked.Decrement(ref pendentes); }
        }
    }

    public bool NoFio => Thread.CurrentThread == fio;
    public int Operacoes => Volatile.Read(ref operacoes);
    public int Pendentes => Volatile.Read(ref pendentes);

    // The host's own calls (conta: false) do not count as the app's work.
    public bool Enfileirar(Action acao, bool conta = true)
    {
        if (conta) Interlocked.Increment(ref pendentes);
        try { fila.Add((acao, conta)); return true; }
        catch (InvalidOperationException) { if (conta) Interlocked.Decrement(ref pendentes); return false; }
    }

    public T Invocar<T>(Func<T> f)
    {
        if (NoFio) return f();
        T r = default; Exception erro = null;
        using var feito = new ManualResetEventSlim();
        if (!Enfileirar(() => { try { r = f(); } catch (Exception e) { erro = e; } finally { feito.Set(); } }, false))
            throw new ObjectDisposedException(nameof(Laco));
        feito.Wait();
        if (erro != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(erro);
        return r;
    }

    // Work that will come back to the loop later (delayed dispatches, one-shot timers) counts as pending.
    public void Adiar(TimeSpan espera, Action acao, bool conta = true)
    {
        if (conta) Interlocked.Increment(ref pendentes);
        Task.Delay(espera < TimeSpan.Zero ? TimeSpan.Zero : espera).ContinueWith(_ =>
        {
            Enfileirar(acao);
            if (conta) Interlocked.Decrement(ref pendentes);
        });
    }

    public void Parar()
    {
        fila.CompleteAdding();
        if (!NoFio) fio.Join(5000);
    }

    public override void Post(SendOrPostCallback d, object estado) => Enfileirar(() => d(estado));
    /// <summary>
    /// Runs the callback on the loop thread and blocks until it ends, unlike the base
    /// SynchronizationContext.Send, which calls it directly on the caller's thread. Called from the
    /// loop thread, Invocar runs it inline.
    /// </summary>
    public override void Send(SendOrPostCallback d, object estado) => Invocar(() => { d(estado); return 0; });
    public override void OperationStarted() => Interlocked.Increment(ref operacoes);
    public override void OperationCompleted() => Interlocked.Decrement(ref operacoes);
    /// <summary>
    /// Returns the same instance rather than the fresh base SynchronizationContext that the default
    /// CreateCopy gives, so copies still post to this loop.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => !NoFio;
    public bool Dispatch(Action acao) => Enfileirar(acao);
    public bool DispatchDelayed(TimeSpan espera, Action acao) { Adiar(espera, acao); return true; }
    public IDispatcherTimer CreateTimer() => new Temporizador(this);

    // The same dispatcher on every thread: the phone has one UI thread.
    public IDispatcher GetForCurrentThread() => this;

    sealed class Temporizador : IDispatcherTimer
    {
        readonly Laco laco;
        int geracao;
        public Temporizador(Laco laco) => this.laco = laco;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            Agendar(++geracao);
        }

        public void Stop() { IsRunning = false; geracao++; }

        // A repeating timer ticks forever, so only a one-shot timer keeps the phone busy.
        void Agendar(int g) => laco.Adiar(Interval, () =>
        {
            if (!IsRunning || g != geracao) return;
            if (!IsRepeating) IsRunning = false;
            Tick?.Invoke(this, EventArgs.Empty);
            if (IsRunning && IsRepeating && g == geracao) Agendar(g);
        }, !IsRepeating);
    }
}
