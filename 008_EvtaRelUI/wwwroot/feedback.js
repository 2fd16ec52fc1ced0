// Feedback: the last clicks, the page's facts, and the picture with hidden parts blacked out.
const trail = [];
document.addEventListener('click', (e) => {
    const t = e.target?.closest?.('button,a,[role="tab"],[role="menuitem"]');
    if (t) { trail.push({ at: Date.now(), text: (t.getAttribute('aria-label') || t.textContent || '').trim().slice(0, 80) }); if (trail.length > 30) trail.shift(); }
}, true);
export function startTrail() { }
export function clicks() { return trail.slice(); }
export function facts() {
    const d = document.documentElement.dataset;
    return { width: innerWidth, height: innerHeight, scale: devicePixelRatio, screenWidth: screen.width, screenHeight: screen.height,
        theme: d.theme ?? null, accent: d.accent ?? null, textSize: d.scale ?? '100', typeface: d.typeface ?? null };
}
export function settled() { }
export function focusId(id) { document.getElementById(id)?.focus(); }
export function snap() { }
export function startMarking(frame, self) { }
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
