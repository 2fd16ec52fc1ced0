// Cover seats.
export function focusFirst(ids, onlyIfLost) {
    if (onlyIfLost && document.activeElement && document.activeElement !== document.body) return;
    for (const id of ids || []) { const el = document.getElementById(id); if (el) { el.focus(); return; } }
}
export function dispose() { }
// The arrows walk the open shifts' seats.
export function walkSeats(root) {
    const key = (e) => {
        if (e.key !== 'ArrowDown' && e.key !== 'ArrowUp') return;
        const seats = [...root.querySelectorAll('.acv-seat')], at = seats.indexOf(document.activeElement);
        if (at < 0) return;
        seats[at + (e.key === 'ArrowDown' ? 1 : -1)]?.focus();
        e.preventDefault();
    };
    root?.addEventListener('keydown', key);
    return { dispose: () => root?.removeEventListener('keydown', key) };
}
// The keyboard to the seat opened from its card (the current one), centred in view when asked.
export function focusSeat(root, centre) {
    const seat = root?.querySelector('.acv-seat[aria-current="true"]') ?? root?.querySelector('.acv-seat');
    seat?.focus({ preventScroll: centre });
    if (centre) seat?.scrollIntoView({ block: 'center' });
}
