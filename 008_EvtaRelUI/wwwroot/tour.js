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
let watching = null;
// Places the card by its target (over it when inside), and on a step that waits for the person's action
// (doing) watches for its When: "press" a press in the target, "shows:sel" or "gone:sel" the part appearing
// or going; then tells .NET the step with this index is done (WhenDone). A step reached by Back does not
// count what already holds when it comes, only a change to it.
export function show(card, hole, target, inside, doing, when, index, self, cameBack) {
    stop();
    const el = document.querySelector(target);
    if (!card) return;
    if (!el) { card.style.removeProperty('top'); card.style.removeProperty('left'); }
    else {
        el.scrollIntoView({ block: 'nearest' });
        const r = el.getBoundingClientRect();
        card.style.position = 'fixed';
        card.style.top = (inside ? r.top + 8 : Math.min(innerHeight - card.offsetHeight - 8, r.bottom + 8)) + 'px';
        card.style.left = Math.max(8, Math.min(innerWidth - card.offsetWidth - 8, inside ? r.left + 8 : r.left)) + 'px';
        if (hole) Object.assign(hole.style, { position: 'fixed', top: r.top + 'px', left: r.left + 'px', width: r.width + 'px', height: r.height + 'px' });
    }
    if (!doing || !when || !self) return;
    const done = () => { stop(); self.invokeMethodAsync('WhenDone', index); };
    if (when === 'press') {
        const press = (e) => { if (e.target.closest?.(target)) done(); };
        document.addEventListener('click', press, true);
        watching = () => document.removeEventListener('click', press, true);
        return;
    }
    const [kind, sel] = [when.slice(0, when.indexOf(':')), when.slice(when.indexOf(':') + 1)];
    if (kind !== 'shows' && kind !== 'gone') return;
    const holds = () => !!document.querySelector(sel) === (kind === 'shows');
    let armed = !(cameBack && holds());
    const look = () => { if (!armed) armed = !holds(); else if (holds()) done(); };
    const mo = new MutationObserver(look);
    mo.observe(document.body, { childList: true, subtree: true });
    watching = () => mo.disconnect();
    look();
}
export function stop() { watching?.(); watching = null; }
export { drawn, pressTab, showing } from './shell.js';
export function dispose() { }
