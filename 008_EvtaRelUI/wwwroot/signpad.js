// A signature pad on a canvas.
let canvas = null;
export function wire(c, self) {
    canvas = c;
    const g = c.getContext('2d');
    g.lineWidth = 2; g.lineCap = 'round';
    let down = false, inked = false;
    const at = (e) => { const r = c.getBoundingClientRect(); return [(e.clientX - r.left) * c.width / r.width, (e.clientY - r.top) * c.height / r.height]; };
    const start = (e) => { down = true; g.beginPath(); g.moveTo(...at(e)); c.setPointerCapture?.(e.pointerId); };
    const move = (e) => { if (!down) return; g.lineTo(...at(e)); g.stroke(); if (!inked) { inked = true; self?.invokeMethodAsync('Inked', true); } };
    const end = () => { down = false; };
    c.addEventListener('pointerdown', start); c.addEventListener('pointermove', move); c.addEventListener('pointerup', end);
    return {
        clear() { g.clearRect(0, 0, c.width, c.height); inked = false; self?.invokeMethodAsync('Inked', false); },
        png() { return c.toDataURL('image/png'); },
        dispose() { c.removeEventListener('pointerdown', start); c.removeEventListener('pointermove', move); c.removeEventListener('pointerup', end); },
    };
}
export function clear() { canvas?.getContext('2d').clearRect(0, 0, canvas.width, canvas.height); }
export function png() { return canvas?.toDataURL('image/png') ?? ''; }
export function dispose() { }
