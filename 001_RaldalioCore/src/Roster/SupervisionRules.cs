namespace Raldalio.Core.Roster;

/// <summary>Regras puras da supervisão, sem tocar na BD: estágio da visita, o que se pode fazer
/// nela e como se pagam os quartos. (29.4.25)</summary>
public static class SupervisionRules
{
    /// <summary>O quarto de hora - o mínimo em que se mede uma visita.</summary>
    public const int QuarterMinutes = 15;
    /// <summary>Até onde vai a visita - a marcada, mais o que tiver corrido. (29.4.25)</summary>
    public static DateTime End(Facts f) => f.BookedEnd.AddMinutes(f.ExtendedMinutes);
    /// <summary>Quando o registo fecha - fim da visita, mais a tolerância. (29.4.25)</summary>
    public static DateTime ClosesAt(Facts f, RosterSettings s) => End(f).AddMinutes(s.SupervisionCloseMinutes);
    /// <summary>A partir de quando se pode marcar a chegada - o início, menos a antecedência.
    /// (29.4.25) Antes deste ponto nada fica aberto.</summary>
    public static DateTime TapOpensAt(Facts f, RosterSettings s) => f.Start.AddMinutes(-s.CheckInOpensMinutes);
    /// <summary>Por onde anda a visita agora. (29.4.25) A ordem importa: o que a encerra
    /// (acabada, dada como falhada, ou cancelada) vem antes do que ainda está por abrir.</summary>
    public static SupervisionStage Stage(Facts f, RosterSettings s, DateTime now)
    {
        // A finished visit or one marked as not happening wins over every other fact, including a
        // cancellation. Cancelled also returns false for both cases.
        if (f.FinishedAt is not null) return SupervisionStage.Finished;
        if (f.DidNotHappen) return SupervisionStage.DidNotHappen;
        if (Cancelled(f)) return SupervisionStage.Cancelled;
        var closes = ClosesAt(f, s);
        if (f.ArrivedAt is null)
        {
            // A visit said to have happened but with no arrival recorded goes straight to
            // ChangesClosed, whatever the time.
            if (f.SaidHappened) return SupervisionStage.ChangesClosed;
            if (now < closes) return SupervisionStage.Booked;
            // Once the closing point passes with no arrival, the service setting decides whether
            // the visit lapses or waits as not tapped.
            return s.SupervisionNoTap == SupervisionNoTap.Lapses
                ? SupervisionStage.DidNotHappen
                : SupervisionStage.NotTapped;
        }
        if (f.StartedAt is null)
        {
            if (f.SaidHappened) return SupervisionStage.ChangesClosed;
            return now < closes ? SupervisionStage.Waiting : SupervisionStage.NotStarted;
        }
        // For a visit that has started, the closing point is checked before End, since ClosesAt
        // comes later than End whenever the tolerance is positive.
        if (now >= closes) return SupervisionStage.ChangesClosed;
        if (now >= End(f)) return SupervisionStage.RunningOver;
        return f.ExtendedMinutes > 0 ? SupervisionStage.Extended : SupervisionStage.Open;
    }

    public static bool Cancelled(Facts f)
    {
        if (f.FinishedAt is not null || f.DidNotHappen) return false;
        if (f.CalledOff) return true;
        // Off alone cancels only while no one has arrived and nobody said the visit happened.
        // CalledOff cancels regardless.
        return f.Off && f.ArrivedAt is null && !f.SaidHappened;
    }

    /// <summary>Cancelada depois de ter começado: chegou alguém ou disseram que houve visita.</summary>
    public static bool CalledOffAfterItBegan(Facts f) => Cancelled(f) && (f.ArrivedAt is not null || f.SaidHappened);

    /// <summary>Cancelar agora corta uma visita em curso: à espera, a decorrer, ou marcada
    /// e ainda antes do fim.</summary>
    public static bool CancelsUnderWay(Facts f, RosterSettings s, DateTime now)
    {
        var st = Stage(f, s, now);
        // Booked counts as under way only before End. After End, a booked visit with no tap is
        // held for pay instead.
        return st == SupervisionStage.Waiting || Live(st)
            || (st == SupervisionStage.Booked && now < End(f));
    }

    public static bool Live(SupervisionStage stage) => stage is SupervisionStage.Open or SupervisionStage.RunningOver
        or SupervisionStage.Extended;

    /// <summary>Quem lê por omissão: gestores e auxiliares quando é sobre o auxiliar; senão
    /// só os gestores. (29.4.25)</summary>
    public static SupervisionReadBy DefaultReadBy(SupervisionAbout about)
        => about == SupervisionAbout.Staff ? SupervisionReadBy.ManagersAndStaff : SupervisionReadBy.Managers;

    /// <summary>A visita pode começar? (29.4.25) Só quando já chegou alguém, ainda não
    /// começou e o registo não fechou.</summary>
    public static bool CanStart(Facts f, RosterSettings s, DateTime now) => Stage(f, s, now) == SupervisionStage.Waiting;

    /// <summary>Aberta e a contar, ou já com as alterações fechadas - aí ainda se escreve. (29.4.25)</summary>
    public static bool CanWrite(SupervisionStage stage) => Live(stage) || stage == SupervisionStage.ChangesClosed;

    /// <summary>Até quando as observações se mexem - até ao fecho, até um dia inteiro depois do
    /// fim, ou até ao fim do dia da visita, conforme a regra do serviço. (18.5.10)</summary>
    public static DateTime NotesUntil(Facts f, RosterSettings s)
    {
        var end = End(f);
        return s.SupervisionNotesUntil switch
        {
            SupervisionNotesUntil.ChangesClose => ClosesAt(f, s),
            SupervisionNotesUntil.DayAfter => end.AddHours(24),
            _ => end.Date.AddDays(1),
        };
    }

    /// <summary>Depois de acabada, as observações mexem-se até NotesUntil; antes disso,
    /// enquanto se pode escrever. (29.4.25)</summary>
    public static bool CanChangeNotes(Facts f, RosterSettings s, DateTime now)
    {
        var st = Stage(f, s, now);
        // For an unfinished visit, note changes follow CanWrite, which covers Live stages and
        // ChangesClosed.
        return st == SupervisionStage.Finished ? now < NotesUntil(f, s) : CanWrite(st);
    }

    /// <summary>Prolongar só enquanto a visita está aberta e a correr e o prolongamento
    /// ainda cabe no máximo por visita.</summary>
    public static bool CanKeepGoing(Facts f, RosterSettings s, DateTime now)
        => Stage(f, s, now) is SupervisionStage.Open or SupervisionStage.RunningOver or SupervisionStage.Extended
            && KeepGoingFits(f, s);

    /// <summary>Cabe mais um prolongamento sem ultrapassar o máximo por visita?</summary>
    public static bool KeepGoingFits(Facts f, RosterSettings s)
        => f.ExtendedMinutes + s.SupervisionKeepGoingMinutes <= s.SupervisionKeepGoingMaxMinutes;

    /// <summary>Pode marcar-se a chegada: ninguém chegou, nada a encerrou, e está entre a
    /// abertura e o fecho. (29.4.25)</summary>
    public static bool CanTap(Facts f, RosterSettings s, DateTime now)
        => f.ArrivedAt is null && f.FinishedAt is null && !f.DidNotHappen && !f.SaidHappened
            && !Cancelled(f) && now >= TapOpensAt(f, s) && now < ClosesAt(f, s);

    /// <summary>O que se paga pelo estágio da visita - para o lugar do auxiliar ou o do supervisor.</summary>
    public static PayHold PayOf(Facts f, RosterSettings s, DateTime now, bool staffSeat) => Stage(f, s, now) switch
    {
        SupervisionStage.DidNotHappen => staffSeat && f.ArrivedAt is not null ? PayHold.None : PayHold.NotPaid,
        SupervisionStage.NotTapped => PayHold.Held,
        SupervisionStage.NotStarted => staffSeat ? PayHold.None : PayHold.Held,
        SupervisionStage.Waiting when now >= End(f) => staffSeat ? PayHold.None : PayHold.Held,
        SupervisionStage.Booked when now >= End(f) => PayHold.Held,
        _ => PayHold.None,
    };

    /// <summary>O lugar do supervisor, desistido, não se paga quando a visita foi cancelada
    /// depois de ter começado.</summary>
    public static bool SupervisorSeatUnpaid(Facts f, bool staffSeat, bool seatCancelled)
        => !staffSeat && seatCancelled && CalledOffAfterItBegan(f);

    /// <summary>A visita caduca por ninguém ter marcado a chegada.</summary>
    public static bool Lapses(Facts f, RosterSettings s, DateTime now)
        => !f.DidNotHappen && f.ArrivedAt is null && Stage(f, s, now) == SupervisionStage.DidNotHappen;

    /// <summary>Os quartos inteiros entre 'start' e 'end'; nunca menos de zero.</summary>
    public static int Quarters(DateTime start, DateTime end)
        => Math.Max(0, (int)((end - start).TotalMinutes / QuarterMinutes));

    /// <summary>Quantos clientes cabem no máximo - um por quarto.</summary>
    public static int MostClients(DateTime start, DateTime end) => Quarters(start, end);

    /// <summary>Reparte os quartos pelos clientes, o resto aos primeiros; vazio quando não
    /// chega um quarto a cada. (29.4.25)</summary>
    public static int[] Share(int quarters, int clients)
    {
        if (clients <= 0 || quarters < clients) return [];
        // Example: 7 quarters over 3 clients gives [3,2,2]; the one leftover quarter goes to the
        // first client.
        return [.. Enumerable.Range(0, clients).Select(i => quarters / clients + (i < quarters % clients ? 1 : 0))];
    }

    /// <summary>Dá um quarto à pessoa na posição 'index', tirado de quem tiver mais (com pelo
    /// menos dois), para que o total nunca mude. (29.4.25)</summary>
    public static int[]? More(IReadOnlyList<int> q, int index)
    {
        if (index < 0 || index >= q.Count || q.Count < 2) return null;
        var donor = -1;
        for (var i = 0; i < q.Count; i++)
            if (i != index && q[i] > 1 && (donor < 0 || q[i] >= q[donor])) donor = i;
        if (donor < 0) return null;
        var r = q.ToArray();
        r[donor] -= 1;
        r[index] += 1;
        return r;
    }

    /// <summary>O inverso - cede um quarto a quem tiver menos, continuando cada um com, pelo menos, um. (29.4.25)</summary>
    public static int[]? Less(IReadOnlyList<int> q, int index)
    {
        // The giver must keep at least one quarter, so a giver with only one returns null.
        if (index < 0 || index >= q.Count || q.Count < 2 || q[index] <= 1) return null;
        var taker = -1;
        for (var i = 0; i < q.Count; i++)
            if (i != index && (taker < 0 || q[i] < q[taker])) taker = i;
        var r = q.ToArray();
        r[taker] += 1;
        r[index] -= 1;
        return r;
    }

    /// <summary>A divisão cabe - a soma bate o número de quartos, todos com pelo menos um.
    /// (29.4.25)</summary>
    public static bool Whole(IReadOnlyList<int> q, int quarters) => q.Count > 0 && q.All(x => x >= 1) && q.Sum() == quarters;

    /// <summary>A divisão atual, cortada a tantas pessoas quantos os quartos, se ainda bate certo;
    /// senão reparte-se de novo. (29.4.25)</summary>
    public static int[] Fit(IReadOnlyList<int> q, int quarters)
    {
        if (q.Count == 0 || quarters <= 0) return [];
        var shown = Math.Min(q.Count, quarters);
        var trimmed = q.Take(shown).ToArray();
        // Extra people beyond the number of quarters are dropped first, because each one needs at
        // least one quarter.
        return Whole(trimmed, quarters) ? trimmed : Share(quarters, shown);
    }

    /// <summary>Os quartos que cabem no espaço livre - ou null quando não se sabe do tamanho.
    /// (29.4.25)</summary>
    public static int? Cap(double? roomMinutes, int minutesAQuarter)
        => roomMinutes is { } room && minutesAQuarter > 0
            ? Math.Max(0, (int)Math.Floor((room + 0.0001) / minutesAQuarter))
            : null;

    /// <summary>Reparte um quarto de cada vez, saltando quem já chegou ao seu limite.
    /// Vazio quando alguém não tem espaço para um quarto, ou não chegam os quartos. (12.5.42)</summary>
    public static int[] ShareCapped(int quarters, IReadOnlyList<int?> caps)
    {
        var n = caps.Count;
        // An entry with a cap below one cannot hold its minimum quarter, so the whole split is
        // refused and the result is empty.
        if (n == 0 || quarters < n || caps.Any(c => c is < 1)) return [];
        var q = new int[n];
        var left = quarters;
        while (left > 0)
        {
            var moving = false;
            for (var i = 0; i < n && left > 0; i++)
            {
                if (caps[i] is { } cap && q[i] >= cap) continue;
                q[i]++;
                left--;
                moving = true;
            }
            // The loop stops once every entry is at its cap, so the result may sum to less than
            // quarters; NotClaimed reports the shortfall.
            if (!moving) break;
        }
        return q;
    }

    /// <summary>As partes cabem nos limites e somam os quartos - ou ficam aquém só quando
    /// todos estão no seu limite. (12.5.42)</summary>
    public static bool Fits(IReadOnlyList<int> q, IReadOnlyList<int?> caps, int quarters)
    {
        if (q.Count == 0 || q.Count != caps.Count || q.Any(x => x < 1)) return false;
        for (var i = 0; i < q.Count; i++)
            if (caps[i] is { } cap && q[i] > cap) return false;
        var total = q.Sum();
        if (total > quarters) return false;
        // A total below quarters is accepted only when every entry sits exactly at its cap. An
        // entry with no cap cannot be at its cap, so any uncapped entry forces an exact sum.
        return total == quarters || q.Select((x, i) => caps[i] is { } cap && x == cap).All(b => b);
    }

    /// <summary>Os quartos que ninguém recebe. (12.5.42)</summary>
    public static int NotClaimed(IReadOnlyList<int> q, int quarters) => Math.Max(0, quarters - q.Sum());

    /// <summary>Como Fit, mas com limites: quem não tem espaço para um quarto fica com zero,
    /// e a divisão atual fica se ainda couber. (12.5.42)</summary>
    public static int[] FitCapped(IReadOnlyList<int> q, IReadOnlyList<int?> caps, int quarters)
    {
        if (q.Count == 0 || quarters <= 0 || q.Count != caps.Count) return [];
        var take = new int[q.Count];
        // Only entries with no cap or a cap of at least one take part, and at most 'quarters' of
        // them, since each one needs a whole quarter. Entries left out stay at zero in the result.
        var live = Enumerable.Range(0, q.Count).Where(i => caps[i] is not (< 1)).Take(quarters).ToList();
        if (live.Count == 0) return take;
        var wanted = live.Select(i => q[i]).ToArray();
        var sizes = live.Select(i => caps[i]).ToList();
        // The current split is kept when it still passes Fits for the surviving entries; otherwise
        // it is spread again under the caps.
        var got = Fits(wanted, sizes, quarters) ? wanted : ShareCapped(quarters, sizes);
        for (var i = 0; i < live.Count; i++) take[live[i]] = got[i];
        return take;
    }

    /// <summary>Os blocos em que a visita corre a partir de 'start' - aqueles quartos uns a seguir
    /// aos outros. (29.4.25)</summary>
    public static IReadOnlyList<(DateTime Start, DateTime End)> Slots(DateTime start, IReadOnlyList<int> q)
    {
        var slots = new List<(DateTime Start, DateTime End)>(q.Count);
        var at = start;
        foreach (var n in q)
        {
            // Slots follow each other with no gaps, each n quarters long, starting at 'start'.
            var end = at.AddMinutes(n * QuarterMinutes);
            slots.Add((at, end));
            at = end;
        }
        return slots;
    }

    /// <summary>De onde se paga a visita a quem marcou. (29.4.25) Sem começo registado, ou
    /// marcando até ao começo, paga-se desde o início marcado; marcando mais tarde, desde o
    /// quarto inteiro em que marcou. (26.5.2)</summary>
    public static DateTime PaidFrom(Facts f, DateTime tap)
        => f.StartedAt is not { } started || tap <= started || tap <= f.Start
            ? f.Start
            : f.Start.AddMinutes((int)Math.Floor((tap - f.Start).TotalMinutes) / QuarterMinutes * QuarterMinutes);

    /// <summary>Marcou tarde: paga-se só a partir de depois do início. (26.5.2)</summary>
    public static bool Late(Facts f, DateTime tap) => PaidFrom(f, tap) > f.Start;

    /// <summary>Os quartos pagos, de PaidFrom até ao fim da visita. (12.5.22)</summary>
    public static int PaidQuarters(Facts f, DateTime tap) => Quarters(PaidFrom(f, tap), End(f));

    public enum PayHold { None, Held, NotPaid }

    /// <summary>O pagamento numa visita de grupo. (26.5.2) No lugar do auxiliar, depois de chegar:
    /// sem marca própria não se paga se a visita já fechou ou se encerrou, e fica retido depois
    /// do fim; com marca tardia fica retido. No outro lugar, fora de 'lead', a visita por acabar
    /// depois do fim fica retida.</summary>
    public static PayHold GroupPayOf(Facts f, RosterSettings s, DateTime now, bool staffSeat, DateTime? ownTap, bool lead)
    {
        var pay = PayOf(f, s, now, staffSeat);
        if (staffSeat)
        {
            if (f.ArrivedAt is null) return pay;
            if (ownTap is not { } tap)
                return Stage(f, s, now) is SupervisionStage.ChangesClosed or SupervisionStage.Finished or SupervisionStage.DidNotHappen or SupervisionStage.Cancelled or SupervisionStage.NotStarted || now >= ClosesAt(f, s)
                    ? PayHold.NotPaid
                    : now >= End(f) ? PayHold.Held : PayHold.None;
            // A late tap is held only while the visit is still open. Once the visit is finished or
            // did not happen, the pay follows PayOf.
            return f.FinishedAt is null && !f.DidNotHappen && SupervisionRules.Late(f, tap) ? PayHold.Held : pay;
        }
        // The lead seat, or any seat PayOf already holds or leaves unpaid, keeps PayOf's result.
        if (lead || pay != PayHold.None) return pay;
        return f.FinishedAt is null && !f.DidNotHappen && !SupervisionRules.Cancelled(f) && now >= End(f)
            ? PayHold.Held
            : PayHold.None;
    }

    /// <summary>Reparte 'quarters' pelos pesos - o maior resto primeiro, e em empate o mais
    /// baixo. Devolve zeros para uma soma nula ou com total nulo. (12.5.22)</summary>
    public static int[] ShareBy(int quarters, IReadOnlyList<int> weights)
    {
        var cer = new int[weights.Count];
        var total = weights.Sum();
        if (quarters <= 0 || total <= 0) return cer;
        // Integer division floors each share, so the base shares can sum to less than quarters,
        // but never by more than the number of weights.
        for (var i = 0; i < cer.Length; i++) cer[i] = quarters * weights[i] / total;
        var left = quarters - cer.Sum();
        // Leftover quarters go to the largest remainders, with ties going to the lower index.
        // Example: 5 quarters with weights [1,1,1] gives a base of [1,1,1], 2 left over, all
        // remainders 2, so the result is [2,2,1]. The sum always equals quarters when the total is
        // positive.
        foreach (var i in Enumerable.Range(0, cer.Length).OrderByDescending(i => quarters * weights[i] % total).ThenBy(i => i).Take(left))
            cer[i]++;
        return cer;
    }

    /// <summary>O que o supervisor reclama por cliente (12.5.22): os quartos repartidos pelos
    /// auxiliares segundo o que cada um registou, e dentro de cada um pelas suas linhas,
    /// somados por id.</summary>
    public static List<(int Ulid, int Qtos)> SupervisorClaim(int quarters, IReadOnlyList<IReadOnlyList<(int Ulid, int Qtos)>> staff)
    {
        // The staff weights are the quarters each one recorded, so the supervisor's quarters are
        // split in proportion to those.
        var cer = ShareBy(quarters, staff.Select(c => c.Sum(x => x.Qtos)).ToList());
        var porUlid = new List<(int Ulid, int Qtos)>();
        for (var i = 0; i < staff.Count; i++)
        {
            var myShare = ShareBy(cer[i], staff[i].Select(x => x.Qtos).ToList());
            for (var j = 0; j < staff[i].Count; j++)
            {
                // Ids whose share rounds to zero are left out of the claim.
                if (myShare[j] == 0) continue;
                // The same id recorded by several staff members is merged into a single entry, in
                // order of first appearance.
                var at = porUlid.FindIndex(m => m.Ulid == staff[i][j].Ulid);
                if (at >= 0) porUlid[at] = (porUlid[at].Ulid, porUlid[at].Qtos + myShare[j]);
                else porUlid.Add((staff[i][j].Ulid, myShare[j]));
            }
        }
        return porUlid;
    }

    /// <summary>As escolhas oferecidas nas definições, em minutos: tolerância do fecho,
    /// prolongamento e máximo de prolongamento. (15.5.27)</summary>
    public static readonly IReadOnlyList<int> CloseChoices = [5, 10, 15, 30];
    public static readonly IReadOnlyList<int> KeepGoingChoices = [15, 30];
    public static readonly IReadOnlyList<int> KeepGoingMaxChoices = [30, 60, 120];

    /// <summary>O que se sabe de uma visita.</summary>
    public sealed record Facts(
        DateTime Start,
        DateTime BookedEnd,
        DateTime? ArrivedAt,
        int ExtendedMinutes,
        DateTime? FinishedAt,
        bool DidNotHappen,
        bool SaidHappened,
        bool Off = false,
        bool CalledOff = false,
        DateTime? StartedAt = null);
}
