// A page of sections: their order, bringing one into view, and following the one in view.
export function order() { return [...document.querySelectorAll('[data-section]')].map(s => s.dataset.section); }
export function bring(id, focus) {
    const el = document.getElementById(id) ?? document.querySelector(`[data-section="${id}"]`);
    if (!el) return false;
    el.scrollIntoView({ block: 'start' });
    if (focus) el.focus?.({ preventScroll: true });
    return true;
}
export function jump(key, fromKeyboard) { return bring(key, fromKeyboard); }
export function follow(main, self) {
    const io = new IntersectionObserver((entries) => {
        const shown = entries.find(e => e.isIntersecting)?.target.dataset.section;
        if (shown) self?.invokeMethodAsync('Showing', shown);
    }, { root: main, threshold: 0.3 });
    main?.querySelectorAll('[data-section]').forEach(s => io.observe(s));
    return { order, bring, jump, dispose: () => io.disconnect() };
}
export function dispose() { }
