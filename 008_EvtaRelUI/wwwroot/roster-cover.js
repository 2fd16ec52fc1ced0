// Cover seats.
export function focusFirst(ids, onlyIfLost) {
    if (onlyIfLost && document.activeElement && document.activeElement !== document.body) return;
    for (const id of ids || []) { const el = document.getElementById(id); if (el) { el.focus(); return; } }
}
export function dispose() { }
