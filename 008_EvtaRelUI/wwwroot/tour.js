// The guided tour: which steps a person has seen, and the card placed by its target.
const seenKey = (person) => `raldalio.tour.${person}.seen`, offKey = (person) => `raldalio.tour.${person}.off`;
const seen = (person) => JSON.parse(localStorage.getItem(seenKey(person)) || '[]');
export function setSeen(key, person) { const s = new Set(seen(person)); s.add(key); localStorage.setItem(seenKey(person), JSON.stringify([...s])); }
export function isSeen(key, person) { return seen(person).includes(key); }
export function seenCount(person) { return seen(person).length; }
export function clearSeen(person) { const n = seenCount(person); localStorage.removeItem(seenKey(person)); return n; }
export function setOff(off, person) { if (off) localStorage.setItem(offKey(person), '1'); else localStorage.removeItem(offKey(person)); }
export function needsTurningBack(person) { return localStorage.getItem(offKey(person)) === '1'; }
export function focusPart(selector) { const el = document.querySelector(selector); if (!el) return false; el.focus(); return true; }
export function show(card, hole, target, inside) {
    const el = document.querySelector(target);
    if (!card) return;
    if (!el) { card.style.removeProperty('top'); card.style.removeProperty('left'); return; }
    el.scrollIntoView({ block: 'nearest' });
    const r = el.getBoundingClientRect();
    card.style.position = 'fixed';
    card.style.top = Math.min(innerHeight - card.offsetHeight - 8, r.bottom + 8) + 'px';
    card.style.left = Math.max(8, Math.min(innerWidth - card.offsetWidth - 8, r.left)) + 'px';
    if (hole) Object.assign(hole.style, { position: 'fixed', top: r.top + 'px', left: r.left + 'px', width: r.width + 'px', height: r.height + 'px' });
}
export function stop() { }
export { drawn, pressTab, showing } from './shell.js';
export function dispose() { }
