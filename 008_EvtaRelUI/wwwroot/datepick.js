// The date picker: focus on a day, Escape, and the field's segments.
export function watch(root, self) {
    const key = (e) => { if (e.key === 'Escape') self?.invokeMethodAsync('Escaped'); };
    root?.addEventListener('keydown', key);
    return { dispose: () => root?.removeEventListener('keydown', key) };
}
// A floating picker kept inside the window.
export function float(root) {
    const fit = () => {
        if (!root) return;
        root.style.translate = '';
        const r = root.getBoundingClientRect();
        root.style.translate = `${Math.min(0, innerWidth - 8 - r.right)}px ${Math.min(0, innerHeight - 8 - r.bottom)}px`;
    };
    fit();
    addEventListener('resize', fit);
    return { dispose: () => removeEventListener('resize', fit) };
}
// The date field ("2 Aug 2026"): ArrowUp/ArrowDown step the day, month or year the caret is in (an empty
// field starts from today), and the change goes to .NET as if typed.
const months = ['Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec'];
export function segments(root) {
    const key = (e) => {
        const field = e.target.closest?.('input[data-seg]');
        if (!field || e.altKey || (e.key !== 'ArrowUp' && e.key !== 'ArrowDown') || field.readOnly) return;
        const m = /^(\d{1,2}) ([A-Za-z]{3}) (\d{4})$/.exec(field.value.trim());
        const at = m ? new Date(+m[3], months.findIndex(x => x.toLowerCase() === m[2].toLowerCase()), +m[1]) : new Date(field.dataset.today + 'T00:00');
        if (isNaN(at)) return;
        e.preventDefault();
        const by = e.key === 'ArrowUp' ? 1 : -1, caret = field.selectionStart ?? 0;
        const part = m ? field.value.slice(0, caret).split(' ').length - 1 : -1;
        if (part === 1) at.setMonth(at.getMonth() + by); else if (part === 2) at.setFullYear(at.getFullYear() + by); else if (m) at.setDate(at.getDate() + by);
        field.value = `${at.getDate()} ${months[at.getMonth()]} ${at.getFullYear()}`;
        field.setSelectionRange(caret, caret);
        field.dispatchEvent(new Event('change', { bubbles: true }));
    };
    root?.addEventListener('keydown', key);
    return { dispose: () => root?.removeEventListener('keydown', key) };
}
export function focusDay(root, iso) { root?.querySelector(`[data-day="${iso}"]`)?.focus(); }
export function focusSel(root, selector) { root?.querySelector(selector)?.focus(); }
export function dispose() { }
