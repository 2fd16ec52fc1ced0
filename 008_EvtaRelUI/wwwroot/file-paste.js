// The new-mail drawer's focus request: the box named by id takes the keyboard (the drawer then clears its request).
export function focusAndClear(id) { document.getElementById(id)?.focus(); }
