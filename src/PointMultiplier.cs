/*
 * Multiplies a point by a scalar on one fixed curve. The scalar is reduced modulo the curve order
 * and split into two scalars by pointOperations. The result is formed as a two-scalar combination,
 * either through the connection state or with a second point mapped from the input.
 */
using System;

internal sealed class PointMultiplier : ECMultiplierBase
{
    protected readonly CurveDefinition curve;
    protected readonly IPointOperations pointOperations;

    public PointMultiplier(CurveDefinition curve, IPointOperations pointOperations)
    {
        // The curve must have a known order because MultiplyPoint reduces every scalar by it.
        if (curve == null || curve.GetOrder() == null)
        {
            throw new ArgumentException(StringTable.GetString(928587278), StringTable.GetString(928587302));
        }

        this.curve = curve;
        this.pointOperations = pointOperations;
    }

    protected override ECPoint MultiplyPoint(ECPoint point, BigNumber k)
    {
        if (!curve.IsEqualTo(point.GetCurve()))
        {
            throw new InvalidOperationException();
        }

        var order = point.GetCurve().GetOrder();
        var parts = pointOperations.DecomposeScalar(k.Mod(order));
        var first = parts[0];
        var second = parts[1];

        if (pointOperations.IsConnected())
        {
            return PointFactory.CombinePoints((IConnectionState)pointOperations, point, first, second);
        }

        var mapped = PointMath.MapPoint(pointOperations, point);
        return PointFactory.CombinePoints(point, first, mapped, second);
    }
}
