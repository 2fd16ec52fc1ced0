// A check box's third, mixed state, which only script can set.
export function mixed(box, on) { if (box) box.indeterminate = !!on; }
