// Keeps and gives back the focus around a save's status.
let held = null;
export function remember() { held = document.activeElement; }
export function restore() { if (held && document.contains(held)) held.focus(); held = null; }
