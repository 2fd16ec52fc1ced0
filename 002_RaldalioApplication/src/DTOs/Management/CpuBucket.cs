namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Одна бакет-строка серии CPU — агрегат SampleWriter'а
/// <c>host_cpu/api_cpu/host_cpu_peak</c> за 1 мин (6 сэмплов 30 с): средние
/// по хосту и API + пик хоста как сумма активных mpstat-категорий (не
/// <c>%idle</c> — он в лупбэк-контейнере даёт ложный 100% в idle-окнах, Итог
/// №5 research hostcpu).
/// <para>
/// <paramref name="HostPercent"/>/<paramref name="HostPeak"/> — null при
/// <c>HostCpuSampler</c> Фазы 1 (пишет NULL, Итог №1 sr2): серия/суммарка не
/// уходят в ноль, а честный null; переход «бакет пережил переключение
/// сэмплера» — <c>Stale=true</c> в <see cref="CpuView"/>.
/// </para>
/// </summary>
public sealed record CpuBucket(
    DateTime StartUtc,
    decimal? HostPercent,
    decimal? ApiPercent,
    decimal? HostPeak);
