// A row of dashboard cards: keeps the chosen card in view.
export function watchRow(row, measure, self) { return { dispose() { }, refit, choose }; }
export function refit(index) { document.querySelectorAll('.dash-cardrow > *')[index]?.scrollIntoView({ block: 'nearest', inline: 'nearest' }); }
export function choose(choice) { }
export function dispose() { }
