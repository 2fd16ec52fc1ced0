// The worked-time review: its shift list and its chart of days.
export { focusIn, dispose } from './roster.js';
const byKey = (root, key) => key == null ? null : root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`);
const dayOf = (root, day) => root?.querySelector(`[data-day="${day}"]`);
let armed = false;
// The next list or chart attached takes the keyboard.
export function armFocus() { armed = true; }
function takeFocus(root) {
    if (!armed) return;
    armed = false;
    root?.querySelector('button,[tabindex]:not([tabindex="-1"])')?.focus({ preventScroll: true });
}
// The day at the top of a scroller, and -1/1 when it sits at either end.
function topDay(scroll) {
    const top = scroll.getBoundingClientRect().top;
    return [...scroll.querySelectorAll('[data-day]')].find(d => d.getBoundingClientRect().bottom > top + 1)?.dataset.day ?? '';
}
const edgeOf = (s) => s.scrollTop <= 0 ? -1 : s.scrollTop + s.clientHeight >= s.scrollHeight - 1 ? 1 : 0;
function onScroll(scroll, say) {
    let queued = false;
    const look = () => { queued = false; say(); };
    const scrolled = () => { if (!queued) { queued = true; requestAnimationFrame(look); } };
    scroll?.addEventListener('scroll', scrolled, { passive: true });
    return () => scroll?.removeEventListener('scroll', scrolled);
}
// The list: the day at its top (and an end reached) told to .NET, the place kept across rows added on top.
export function attachList(scroll, self, reports) {
    const off = reports ? onScroll(scroll, () => self.invokeMethodAsync('Scrolled', topDay(scroll), edgeOf(scroll))) : () => { };
    takeFocus(scroll);
    return {
        height: () => scroll?.scrollHeight ?? 0,
        keep(before) { if (scroll) scroll.scrollTop += scroll.scrollHeight - before; },
        toDay(day) { dayOf(scroll, day)?.scrollIntoView({ block: 'start' }); },
        focusRow(key, order) {
            for (const k of [key, ...(order || [])]) { const el = byKey(scroll, k); if (el) { el.focus(); return; } }
        },
        dispose: off
    };
}
// The rail of whose shifts: nothing is watched on it.
export function attachRail(rail) { return { dispose() { } }; }
// The chart of days: the day in view told to .NET (Viewed), an end reached (Edge), and the roster strip's
// lens put over the part of that day shown.
export function attachChart(route, self) {
    const scroller = () => route.scrollHeight > route.clientHeight ? route : route.parentElement;
    let lens = null, viewed = null;
    const lensOn = () => {
        const s = scroller(), d = dayOf(route, viewed);
        if (!lens || !s || !d) { if (lens) lens.hidden = true; return; }
        const top = s.getBoundingClientRect().top - d.getBoundingClientRect().top, h = d.offsetHeight || 1;
        lens.hidden = false;
        lens.style.top = Math.max(0, top / h * 100) + '%';
        lens.style.height = Math.min(100, s.clientHeight / h * 100) + '%';
    };
    const say = () => {
        const s = scroller();
        const day = topDay(s);
        if (day && day !== viewed) { viewed = day; self.invokeMethodAsync('Viewed', day); }
        const edge = edgeOf(s);
        if (edge) self.invokeMethodAsync('Edge', edge);
        lensOn();
    };
    const offs = [onScroll(route, say), onScroll(route.parentElement, say)];
    takeFocus(route);
    const toDay = (day) => { viewed = day; dayOf(route, day)?.scrollIntoView({ block: 'start' }); lensOn(); };
    return {
        strip(scroll, lensEl) { lens = lensEl; lensOn(); },
        // Where the reading is: the day at the top and how far into it.
        hold() {
            const s = scroller(), day = topDay(s), d = dayOf(route, day);
            return d ? { day, offset: s.getBoundingClientRect().top - d.getBoundingClientRect().top } : null;
        },
        restore(held) {
            const d = dayOf(route, held?.day), s = scroller();
            if (d && s) s.scrollTop += d.getBoundingClientRect().top - s.getBoundingClientRect().top + held.offset;
        },
        toDay,
        view: toDay,
        reveal(key) { byKey(route, key)?.scrollIntoView({ block: 'nearest' }); },
        refresh: lensOn,
        dispose() { offs.forEach(off => off()); }
    };
}
