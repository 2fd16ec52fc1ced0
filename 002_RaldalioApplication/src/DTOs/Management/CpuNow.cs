namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Слой «Сейчас» CPU-карточки — последний замер SampleWriter'а из
/// <c>management.cpu_bucket</c>. <paramref name="TakenUtc"/> — не старее ~30 с
/// (SampleWriter раз в 30 с); если свежих замеров нет (read-model ещё не
/// успел накопить данные, или все 3 сэмплера упали) — покрывается
/// <c>Stale=true</c> в <see cref="CpuView"/>.
/// <para>
/// <paramref name="HostPercent"/> — null, пока <c>HostCpuSampler</c> в Фазе 1
/// пишет NULL: цифра хоста Фазы 1 = комм-слой, Фаза 2 = свой MacCpuSampler.
/// </para>
/// </summary>
public sealed record CpuNow(
    DateTime TakenUtc,
    decimal? HostPercent,
    decimal ApiPercent,
    decimal? Load1);
