// A house's cover grid: a stretch drawn along a lane's zone (CoverDragAt, CoverDragEnd) or a click on it
// (CoverClicked), as shares of the day from the zone's left edge, with the place of the group under it.
export function watchCover(root, self) {
    let g = null;
    const ride = document.createElement('div');
    ride.className = 'rs-cv-ride';
    ride.setAttribute('aria-hidden', 'true');
    Object.assign(ride.style, { position: 'fixed', pointerEvents: 'none', display: 'none' });
    document.body.appendChild(ride);
    const share = (zone, x) => { const r = zone.getBoundingClientRect(); return Math.min(1, Math.max(0, (x - r.left) / r.width)); };
    const move = (e) => {
        if (!g.moving && Math.abs(e.clientX - g.x) < 4) return;
        g.moving = true;
        const b = share(g.zone, e.clientX);
        self.invokeMethodAsync('CoverDragAt', g.kind, g.a, b).then(box => {
            if (!g) return;
            const r = g.zone.getBoundingClientRect();
            Object.assign(ride.style, { display: 'block', top: r.top + 'px', height: r.height + 'px',
                left: r.left + r.width * box.left / 100 + 'px', width: r.width * box.width / 100 + 'px' });
            ride.textContent = box.label;
        }).catch(() => { });
    };
    const up = (e) => {
        document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
        const d = g; g = null; ride.style.display = 'none';
        if (d.moving) self.invokeMethodAsync('CoverDragEnd', d.day, d.kind, d.a, share(d.zone, e.clientX), d.place);
        else self.invokeMethodAsync('CoverClicked', d.day, d.kind, d.a, d.place);
    };
    const down = (e) => {
        const zone = e.target.closest?.('.rs-cv-zone[data-zone]'), lane = zone?.closest('.rs-cv-lane[data-day]');
        if (e.button !== 0 || !lane || !root.contains(lane) || e.target.closest('.vc,button,a,.rs-chip')) return;
        const place = e.target.closest('[data-place]')?.dataset.place;
        g = { zone, kind: zone.dataset.zone, day: lane.dataset.day, a: share(zone, e.clientX), x: e.clientX, place: place ? +place : null, moving: false };
        document.addEventListener('pointermove', move); document.addEventListener('pointerup', up);
    };
    root?.addEventListener('pointerdown', down);
    return { dispose() { root?.removeEventListener('pointerdown', down); ride.remove(); } };
}
export function dispose() { }
