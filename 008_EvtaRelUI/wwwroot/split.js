// A time split bar whose cuts are dragged.
export function watchDial(bar, self) {
    let cut = -1;
    const down = (e) => { const c = e.target.closest?.('[data-cut]'); if (c) { cut = +c.dataset.cut; bar.setPointerCapture?.(e.pointerId); } };
    const move = (e) => {
        if (cut < 0) return;
        const r = bar.getBoundingClientRect();
        self?.invokeMethodAsync('Drag', cut, Math.min(1, Math.max(0, (e.clientX - r.left) / r.width)));
    };
    const up = () => { cut = -1; };
    bar?.addEventListener('pointerdown', down); bar?.addEventListener('pointermove', move); bar?.addEventListener('pointerup', up);
    return { dispose() { bar?.removeEventListener('pointerdown', down); bar?.removeEventListener('pointermove', move); bar?.removeEventListener('pointerup', up); } };
}
export function dispose() { }
