// Text at the caret of a text field.
export function insertAtCaret(field, text) {
    if (!field) return;
    const start = field.selectionStart ?? field.value.length, end = field.selectionEnd ?? start;
    field.value = field.value.slice(0, start) + text + field.value.slice(end);
    field.selectionStart = field.selectionEnd = start + text.length;
    field.dispatchEvent(new Event('input', { bubbles: true }));
    field.focus();
}
export function wrapSelection(field, mark) {
    if (!field) return;
    const start = field.selectionStart, end = field.selectionEnd;
    field.value = field.value.slice(0, start) + mark + field.value.slice(start, end) + mark + field.value.slice(end);
    field.selectionStart = start + mark.length; field.selectionEnd = end + mark.length;
    field.dispatchEvent(new Event('input', { bubbles: true }));
    field.focus();
}
export function apply(field, text) {
    if (!field) return false;
    field.value = text;
    field.dispatchEvent(new Event('input', { bubbles: true }));
    return true;
}
// The formatting keys on a text body: Ctrl+B marks the selection bold (**), Ctrl+I italic (_).
const bound = new WeakSet();
export function bind(field) {
    if (!field || bound.has(field)) return;
    bound.add(field);
    field.addEventListener('keydown', (e) => {
        const mark = (e.ctrlKey || e.metaKey) && { b: '**', i: '_' }[e.key.toLowerCase()];
        if (!mark) return;
        e.preventDefault();
        wrapSelection(field, mark);
    });
}
