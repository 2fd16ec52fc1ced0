// The mail writing box: a content-editable area that tells the page what was typed.
const kept = new WeakMap();
export function attach(box, self, html, sends) {
    if (!box) return;
    box.contentEditable = 'true';
    if (html != null) box.innerHTML = html;
    const input = () => self?.invokeMethodAsync('Typed', box.innerText);
    const key = (e) => { if (e.key === 'Enter' && (e.ctrlKey || e.metaKey) && kept.get(box)?.sends) { e.preventDefault(); self?.invokeMethodAsync('Send'); } };
    box.addEventListener('input', input); box.addEventListener('keydown', key);
    kept.set(box, { input, key, sends });
}
export function detach(box) { const k = kept.get(box); if (k) { box.removeEventListener('input', k.input); box.removeEventListener('keydown', k.key); kept.delete(box); } }
export function sends(box, on) { const k = kept.get(box); if (k) k.sends = on; }
export function set(box, html, text) { if (box) box.innerHTML = html; }
export function focusEnd(box) {
    if (!box) return;
    box.focus();
    const r = document.createRange(); r.selectNodeContents(box); r.collapse(false);
    const s = getSelection(); s.removeAllRanges(); s.addRange(r);
}
export function tool(box, what) { box?.focus(); document.execCommand(what); }
