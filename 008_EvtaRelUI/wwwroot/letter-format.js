// The letter editor's body field.
export { insertAtCaret, apply, bind } from './caret.js';
