// Clamped texts: which ones overflow their box, measured again (Remeasure) as the box changes size.
export function overflowing(root) {
    return [...(root?.querySelectorAll('[data-clamp]') ?? [])].filter(e => e.scrollHeight > e.clientHeight + 1).map(e => e.dataset.clamp);
}
export function watch(root, relay) {
    const ro = new ResizeObserver(() => relay?.invokeMethodAsync('Remeasure').catch(() => { }));
    if (root) ro.observe(root);
    return { dispose: () => ro.disconnect() };
}
export function dispose() { }
