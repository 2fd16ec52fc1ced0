// Documents shown in the page from bytes.
export function toObjectUrl(bytes, type) { return URL.createObjectURL(new Blob([bytes], { type })); }
export function revoke(url) { if (url) URL.revokeObjectURL(url); }
export function show(stageId, type, bytes) {
    const stage = document.getElementById(stageId);
    if (!stage) return null;
    const url = toObjectUrl(bytes, type);
    const frame = document.createElement(type?.startsWith('image/') ? 'img' : 'iframe');
    frame.src = url; frame.style.width = '100%'; frame.style.border = '0';
    stage.replaceChildren(frame);
    return url;
}
