// Feedback: the last clicks, the page's facts, and the picture with hidden parts blacked out.
const trail = [];
let trailing = false;
// The last 30 presses on buttons, links, tabs and menu items, kept from the first call on.
export function startTrail() {
    if (trailing) return;
    trailing = true;
    document.addEventListener('click', (e) => {
        const t = e.target?.closest?.('button,a,[role="tab"],[role="menuitem"]');
        if (t) { trail.push({ at: Date.now(), text: (t.getAttribute('aria-label') || t.textContent || '').trim().slice(0, 80) }); if (trail.length > 30) trail.shift(); }
    }, true);
}
export function clicks() { return trail.slice(); }
export function facts() {
    const d = document.documentElement.dataset;
    return { width: innerWidth, height: innerHeight, scale: devicePixelRatio, screenWidth: screen.width, screenHeight: screen.height,
        theme: d.theme ?? null, accent: d.accent ?? null, textSize: d.scale ?? '100', typeface: d.typeface ?? null };
}
// Resolves once the page has drawn twice, so the picture is of what has settled.
export function settled() { return new Promise(r => requestAnimationFrame(() => requestAnimationFrame(r))); }
export function focusId(id) { document.getElementById(id)?.focus(); }
// The picture in the note.
export function snap(img, bytes, type) { showPicture(img, bytes, type); }
// A box dragged over the picture goes to .NET (BoxDrawn) in the frame's mode, its corners as fractions of the frame.
const marking = new WeakSet();
export function startMarking(frame, self) {
    if (!frame || marking.has(frame)) return;
    marking.add(frame);
    let from = null;
    const at = (e) => { const r = frame.getBoundingClientRect(); return [(e.clientX - r.left) / r.width, (e.clientY - r.top) / r.height]; };
    frame.addEventListener('pointerdown', (e) => { if (e.button === 0 && !e.target.closest('button')) { from = at(e); frame.setPointerCapture?.(e.pointerId); e.preventDefault(); } });
    frame.addEventListener('pointerup', (e) => { if (!from) return; const [x, y] = at(e); self.invokeMethodAsync('BoxDrawn', frame.dataset.mode, from[0], from[1], x, y); from = null; });
}
export function showPicture(img, bytes, type) {
    if (!img) return;
    if (img.src?.startsWith('blob:')) URL.revokeObjectURL(img.src);
    img.src = bytes ? URL.createObjectURL(new Blob([bytes], { type })) : '';
}
export async function paintHidden(bytes, type, boxes) {
    const bitmap = await createImageBitmap(new Blob([bytes], { type }));
    const canvas = document.createElement('canvas');
    canvas.width = bitmap.width; canvas.height = bitmap.height;
    const g = canvas.getContext('2d');
    g.drawImage(bitmap, 0, 0);
    g.fillStyle = '#000';
    for (const b of boxes || []) g.fillRect(b.x ?? b.X, b.y ?? b.Y, b.w ?? b.W, b.h ?? b.H);
    const blob = await new Promise(r => canvas.toBlob(r, type));
    return new Uint8Array(await blob.arrayBuffer());
}
export async function copyReport(text, picture, type) {
    try {
        const items = { 'text/plain': new Blob([text], { type: 'text/plain' }) };
        if (picture) items[type] = new Blob([picture], { type });
        await navigator.clipboard.write([new ClipboardItem(items)]);
        return true;
    } catch { return false; }
}
export function watchFeedbackKey(self) {
    const key = (e) => { if (e.key === 'F8') { e.preventDefault(); self?.invokeMethodAsync('OnFeedbackKey'); } };
    document.addEventListener('keydown', key);
    return { dispose: () => document.removeEventListener('keydown', key) };
}
export function dispose() { }
