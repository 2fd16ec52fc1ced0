// The page-wide watches the shell calls by global name: ggLag (freezes and slow presses),
// ggTrail (editor sittings) and ggSignals (button presses).
(function () {
    const bands = [100, 250, 500, 1000, 2500];
    const band = (ms) => { let i = bands.findIndex(b => ms < b); return i < 0 ? bands.length : i; };
    const fresh = () => ({ freezes: 0, freezeMs: 0, freezeLongestMs: 0, slowClicks: 0, slowKeys: 0, pressLongestMs: 0,
        freezeBands: new Array(bands.length + 1).fill(0), pressBands: new Array(bands.length + 1).fill(0) });
    let lag = fresh();
    try {
        new PerformanceObserver((list) => {
            for (const e of list.getEntries()) {
                lag.freezes++; lag.freezeMs += Math.round(e.duration);
                lag.freezeLongestMs = Math.max(lag.freezeLongestMs, Math.round(e.duration));
                lag.freezeBands[band(e.duration)]++;
            }
        }).observe({ type: 'longtask', buffered: true });
        new PerformanceObserver((list) => {
            for (const e of list.getEntries()) {
                if (e.duration < 200) continue;
                if (e.name === 'click' || e.name === 'pointerdown') lag.slowClicks++; else if (e.name === 'keydown') lag.slowKeys++; else continue;
                lag.pressLongestMs = Math.max(lag.pressLongestMs, Math.round(e.duration));
                lag.pressBands[band(e.duration)]++;
            }
        }).observe({ type: 'event', durationThreshold: 104, buffered: true });
    } catch { /* the browser has no such observers: nothing is counted */ }
    window.ggLag = {
        take() { const now = lag; lag = fresh(); return now; },
        peek() { return lag; },
        heap() { return performance.memory?.usedJSHeapSize ?? null; },
        watchOverlayKey(self) {
            document.addEventListener('keydown', (e) => {
                if (e.ctrlKey && e.shiftKey && e.key.toLowerCase() === 'l') { e.preventDefault(); self.invokeMethodAsync('ToggleOverlay'); }
            });
        },
    };

    let trailSelf = null, since = Date.now();
    window.ggTrail = {
        attach(self) { trailSelf = self; since = Date.now(); },
        detach(self) { if (trailSelf === self) trailSelf = null; },
        saved(flow) { trailSelf?.invokeMethodAsync('Sitting', { flow, ms: Date.now() - since, saved: true, touched: true }); since = Date.now(); },
        kept(flow) { trailSelf?.invokeMethodAsync('Sitting', { flow, ms: Date.now() - since, saved: false, touched: true }); since = Date.now(); },
    };

    let words = [], presses = new Map(), seen = new Set();
    document.addEventListener('click', (e) => {
        const b = e.target?.closest?.('button,[role="button"],a');
        if (!b) return;
        const key = (b.getAttribute('aria-label') || b.textContent || '').trim().slice(0, 60);
        if (!key) return;
        seen.add(key);
        const at = presses.get(key) ?? { kind: 'press', key, detail: null, n: 0, empty: 0, unpicked: 0 };
        at.n++;
        presses.set(key, at);
    }, true);
    window.ggSignals = {
        words(w) { words = w || []; },
        take(leaving) {
            const out = { items: [...presses.values()], seen: [...seen] };
            if (leaving) { presses = new Map(); seen = new Set(); }
            return out;
        },
    };
})();
