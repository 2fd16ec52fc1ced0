// Printing a sheet: the footer lines go on the sheet, then the browser's print.
let prepared = null;
export function prepare(sheet, left, mid) {
    if (!sheet) return;
    prepared = sheet;
    sheet.dataset.footLeft = left ?? '';
    sheet.dataset.footMid = mid ?? '';
    document.body.classList.add('printing');
}
export function finish() { document.body.classList.remove('printing'); prepared = null; }
export function print(sheet, left, mid) { prepare(sheet, left, mid); window.print(); finish(); }
