// Focus and scrolling in a mail thread.
const byId = (id) => id == null ? null : document.getElementById(String(id));
export function focusOn(id) { byId(id)?.focus(); }
export function settle(area, pinId) { if (area) area.scrollTop = pinId == null ? area.scrollHeight : area.scrollTop; }
export function toArea(area) { area?.focus(); }
export function toMessage(area, messageId, first) { area?.querySelector(`[data-message="${messageId}"]`)?.scrollIntoView({ block: first ? 'start' : 'nearest' }); }
export function toRow(area, row) { area?.querySelector(`[data-row="${row}"]`)?.focus(); }
function nextOr(id, at, fallbackId) {
    const items = document.querySelectorAll(`[id^="${id}"]`);
    (items[at] ?? items[at - 1] ?? byId(fallbackId))?.focus();
}
export function toFileRemove(id, at, addId) { nextOr(id, at, addId); }
export function toLinkCross(id, at, addId) { nextOr(id, at, addId); }
export function toOffer(id, at, fallbackId) { nextOr(id, at, fallbackId); }
