// The roster's side panel.
export function dispose() { }
