namespace Raldalio.Core.Diagnostics
{
    // The recognition that the same fault is the same fault, which groups fault reports into
    // records of their own.
    //
    // What it reads is the type of the exception that escaped, and the first frame of the
    // application's own code in its stack. Deliberately not the message or the line number: the
    // same fault does not always say the same thing, and counting them would count the same fault
    // again each time one of them moved.
    public static class FaultSignature
    {
        // The longest a signature is, to match the column that holds it. A longer one is cut
        // down, not rejected.
        public const int MaxLength = 200;

        // The signature given to a report that has neither an exception type nor a frame of the
        // application's own code.
        public const string Unattributable = "(no stack)";

        // The signature for a fault: the short type name of the exception that escaped, at the
        // first frame of the application's own code. Null-safe about everything, since the
        // callers are catch handlers.
        public static string For(string? exceptionType, string? stack)
        {
            var type = TypeName(exceptionType);
            var frame = FirstOwnFrame(stack);

            // With no type and no frame there is nothing to group by, so every such report shares
            // one record.
            if (string.IsNullOrEmpty(type) && frame is null) return Unattributable;

            // A frame with no type still gives " at Class.Method", with a leading space.
            var signature = frame is null ? type : $"{type} at {frame}";

            // Truncated, not rejected: the report of the fault itself is worth more than how it is
            // grouped.
            return signature.Length > MaxLength ? signature[..MaxLength] : signature;
        }

        // The first frame of the application's own code in the stack, reduced to class and
        // method, with the parameters dropped and a compiler-given worker (an await's resume, a
        // lambda) read back as the method inside it.
        private static string? FirstOwnFrame(string? stack)
        {
            if (string.IsNullOrWhiteSpace(stack)) return null;

            foreach (var line in stack.Split('\n'))
            {
                var frame = line.Trim().TrimEnd('\r');
                // Only lines beginning "at " are frames; lines such as an inner exception's header
                // are skipped.
                if (!frame.StartsWith("at ", StringComparison.Ordinal)) continue;

                var inside = frame[3..].Trim();
                // Frames from framework or library code are skipped, so the signature names where
                // the application was when the fault rose.
                if (!OwnFrames.Any(p => inside.StartsWith(p, StringComparison.Ordinal))) continue;

                var site = inside;
                var paren = site.IndexOf('(');
                // A paren at index 0 is left alone, so the site is never cut to nothing.
                if (paren > 0) site = site[..paren];

                return Shorten(Unwrap(site).Trim());
            }

            return null;
        }

        // A compiler gives an await's resume and a lambda a name of its own (+<M>d__5.MoveNext),
        // and the code in them is the method's own code, so it is read back as the method. When
        // there is no name between the brackets, only the part before them is kept.
        private static string Unwrap(string site)
        {
            var open = site.IndexOf("+<", StringComparison.Ordinal);
            if (open < 0) return site;

            // The close is searched from the "+<" on, so a '>' earlier in the site is never
            // matched.
            var close = site.IndexOf('>', open);
            if (close < 0) return site;

            var outer = site[..open];
            var inner = site[(open + 2)..close];

            // "Shop.Cart+<Save>d__5.MoveNext" gives "Shop.Cart.Save", which Shorten turns into
            // "Cart.Save".
            return string.IsNullOrEmpty(inner) ? outer : $"{outer}.{inner}";
        }

        // The last part of a dotted type name: the namespace is dropped, which keeps the stored
        // value short.
        private static string TypeName(string? dotted)
        {
            if (string.IsNullOrWhiteSpace(dotted)) return string.Empty;

            var parts = dotted.Trim().Split('.', StringSplitOptions.RemoveEmptyEntries);

            // "System.InvalidOperationException" gives "InvalidOperationException"; a name of only
            // dots gives empty.
            return parts.Length > 0 ? parts[^1] : string.Empty;
        }

        // A class and its method are the part that means something, so what is stored is the last
        // two parts of a dotted name.
        private static string Shorten(string? dotted)
        {
            if (string.IsNullOrWhiteSpace(dotted)) return string.Empty;

            var parts = dotted.Trim().Split('.', StringSplitOptions.RemoveEmptyEntries);

            // "Raldalio.Shop.Cart.Save" gives "Cart.Save"; names of one or two parts are kept
            // whole.
            return parts.Length <= 2 ? string.Join('.', parts) : $"{parts[^2]}.{parts[^1]}";
        }

        // The namespaces whose frames count as the application's own code.
        private static readonly string[] OwnFrames = ["Raldalio.", "EvtaRel.", "ValraNix."];
    }
}
