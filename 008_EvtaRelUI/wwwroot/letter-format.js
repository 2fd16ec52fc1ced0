// The letter editor's body field.
export { insertAtCaret, wrapSelection, apply, bind } from './caret.js';
