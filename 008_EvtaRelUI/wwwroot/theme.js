// The document's look: theme, accent, text size, typeface and the rest, worn as attributes on
// <html> and remembered in local storage.
const names = ['theme', 'accent', 'scale', 'typeface', 'colour', 'backdrop', 'tint', 'lines', 'scrollsize', 'scrollshow', 'scrollcolour'];
const key = 'raldalio.look';
function put(values) {
    const d = document.documentElement;
    names.forEach((n, i) => { const v = values[i]; if (v === null || v === undefined || v === '') d.removeAttribute('data-' + n); else d.setAttribute('data-' + n, String(v)); });
}
export function apply(...values) { put(values); }
export function current() {
    const d = document.documentElement, out = {};
    names.forEach(n => { const v = d.getAttribute('data-' + n); if (v !== null) out[n] = v; });
    return out;
}
export function remember(...values) {
    const out = {};
    names.forEach((n, i) => { if (values[i] !== null && values[i] !== undefined) out[n] = String(values[i]); });
    localStorage.setItem(key, JSON.stringify(out));
}
export function remembered() { return JSON.parse(localStorage.getItem(key) || 'null'); }
export function forcedColours() { return matchMedia('(forced-colors: active)').matches; }
export function watchForcedColours(self) { matchMedia('(forced-colors: active)').addEventListener('change', () => self?.invokeMethodAsync('ForcedColoursChanged')); }
export function readSwatches(themes, accents, worn) {
    const out = {}, probe = document.createElement('div');
    probe.style.display = 'none';
    document.body.appendChild(probe);
    for (const t of [...themes, worn].filter(Boolean)) {
        probe.setAttribute('data-theme', t);
        const s = getComputedStyle(probe);
        out[t] = { surface: s.getPropertyValue('--surface').trim(), text: s.getPropertyValue('--text').trim(), accent: s.getPropertyValue('--accent').trim() };
    }
    probe.remove();
    return out;
}
