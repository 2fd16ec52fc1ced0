// A row of dashboard cards: which form they take (full when "auto" and all fit full, or as chosen) and which
// fit on the line, the chosen card kept on it; told to .NET (Fitted) from the measuring copy.
export function watchRow(row, measure, self) {
    let choice = 'auto', selected = -1, said = '';
    const widths = (form) => [...(measure?.querySelectorAll(`[data-m="${form}"] [data-i]`) ?? [])].map(c => c.getBoundingClientRect().width);
    const fits = (list, room, gap, more) => {
        const total = list.reduce((s, w) => s + w, 0) + gap * Math.max(0, list.length - 1);
        if (total <= room) return list.map((_, i) => i);
        const order = selected >= 0 && selected < list.length ? [selected, ...list.keys()].filter((v, i, a) => a.indexOf(v) === i) : [...list.keys()];
        const shown = [];
        let used = more;
        for (const i of order) { if (used + list[i] + gap > room) break; used += list[i] + gap; shown.push(i); }
        return shown.sort((a, b) => a - b);
    };
    const fit = () => {
        if (!row || !measure) return;
        const room = row.clientWidth, gap = parseFloat(getComputedStyle(row).columnGap) || 0;
        const more = measure.querySelector('[data-more]')?.getBoundingClientRect().width ?? 0;
        const full = widths('f'), compact = widths('c');
        const allFull = fits(full, room, gap, more).length === full.length;
        const isFull = choice === 'full' || (choice === 'auto' && allFull);
        const shown = fits(isFull ? full : compact, room, gap, more + gap);
        const now = [isFull, shown.join(','), choice].join('|');
        if (now === said) return;
        said = now;
        self?.invokeMethodAsync('Fitted', isFull, shown, choice);
    };
    const ro = new ResizeObserver(fit);
    if (row) ro.observe(row);
    return {
        refit(index) { selected = index; fit(); },
        choose(to) { choice = to; fit(); },
        dispose: () => ro.disconnect()
    };
}
export function dispose() { }
