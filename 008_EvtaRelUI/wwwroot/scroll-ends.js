// A scrolling rail that marks whether there is more to either side.
export function watch(rail) {
    const mark = () => {
        if (!rail) return;
        rail.dataset.start = rail.scrollLeft > 0 ? '1' : '';
        rail.dataset.end = rail.scrollLeft + rail.clientWidth < rail.scrollWidth - 1 ? '1' : '';
    };
    rail?.addEventListener('scroll', mark, { passive: true });
    mark();
    return { dispose: () => rail?.removeEventListener('scroll', mark) };
}
export function dispose() { }
