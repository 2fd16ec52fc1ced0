// The date picker: focus on a day, Escape, and the field's segments.
export function watch(root, self) {
    const key = (e) => { if (e.key === 'Escape') self?.invokeMethodAsync('Escaped'); };
    root?.addEventListener('keydown', key);
    return { dispose: () => root?.removeEventListener('keydown', key) };
}
export function float(root) { return { dispose() { } }; }
export function segments(root) { return { dispose() { } }; }
export function focusDay(root, iso) { root?.querySelector(`[data-day="${iso}"]`)?.focus(); }
export function focusSel(root, selector) { root?.querySelector(selector)?.focus(); }
export function dispose() { }
