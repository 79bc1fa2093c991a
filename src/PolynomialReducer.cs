/// <summary>
/// Computes a point from a scalar with a comb method. The scalar's bits are read in interleaved
/// columns, each column forms an index into the point's table, and the selected points are combined
/// into the result one column at a time.
/// </summary>
internal sealed class PolynomialReducer : ECMultiplierBase {
    protected override ECPoint ComputeRemainder(ECPoint point, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd scalar) {
        CurveDefinition curve = point.__nb54eb6d4f7cdd9c74f86ff96();
        int fieldSize = FieldHelper.fjm(curve);
        if (scalar.ajbg() > fieldSize) {
            throw new System.InvalidOperationException(StringTable.GetString(928584704));
        }
        BindingEntry entry = FieldHelper.fjo(point);
        PointTableProvider table = entry.GetTarget();
        int width = entry.GetIndex();
        // Example: fieldSize 256 and width 5 give 52 columns and 260 padded bits. Column 0 reads
        // bits 259, 207, 155, 103 and 51, and the first bit read becomes the index's highest bit.
        int columns = (fieldSize + width - 1) / width;
        ECPoint result = curve.__n4fe25829115289f76aeba811();
        int totalBits = columns * width;
        uint[] bits = BigIntHelper.nzh(totalBits, scalar);
        int top = totalBits - 1;
        for (int column = 0; column < columns; column++) {
            uint index = 0u;
            int bitPosition = top - column;
            while (bitPosition >= 0) {
                // bit is not masked to one bit. XOR-ing in bit >> 1 before the shift cancels its
                // upper bits at the final XOR, so only its lowest bit enters index.
                uint bit = bits[bitPosition >> 5] >> (bitPosition & 31);
                index ^= bit >> 1;
                index <<= 1;
                index ^= bit;
                bitPosition -= columns;
            }
            ECPoint addend = table.__n4e445fd873971dcd041b5809((int)index);
            result = result.__nad06e525b2d21888311d77a2(addend);
        }
        return result.__ne0fa4069fa5c3543556ef33d(entry.__n548babfe204e211256dc667f());
    }
}
