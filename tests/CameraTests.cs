/*
 * Checks Camera's orbit maths on its own, with no panel: polar placement around the target,
 * rotation, backup and restore, and panning the target on a plane while the offset is kept.
 */
using System;
using DirXModule;
using Microsoft.DirectX;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Passes when the two points are less than 0.001 apart; on failure the message shows the
    /// actual point.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).Length() < 0.001f, actual.X + " " + actual.Y + " " + actual.Z);
    }

    [Fact]
    public void CameraOrbitsItsTargetKeepsItsOffsetAndRestoresItsBackup()
    {
        Camera c = new Camera(new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0));
        c.SetPolarPosition(0, 0, 10);
        Near(new Vector3(10, 0, 0), c.Position);
        c.SetTarget(5, 5, 0);
        // The polar offset (10, 0, 0) is kept when the target moves to (5, 5, 0).
        Near(new Vector3(15, 5, 0), c.Position);
        c.Rotate((float)(Math.PI / 2), (float)(3 * Math.PI / 2));
        Near(new Vector3(5, 5, -10), c.Position);
        c.BackupCamera();
        c.SetPolarPosition(new Vector3(1, 2, 3));
        c.SetTarget(new Vector3(0, 0, 0));
        c.RestoreBackup();
        Near(new Vector3(5, 5, -10), c.Position);
        Near(new Vector3(5, 5, 0), c.Target);
        Near(new Vector3(0, 0, -1), c.upDirection);
        Assert.False(c.backup);

        c.Rotate(0, 5.5f);
        Vector3 offset = c.Position - c.Target, target = c.Target;
        c.MoveTargetOnPlane(100, 0);
        // A 100-pixel sideways pan moves the target exactly one unit.
        Assert.Equal(1.0f, (c.Target - target).Length(), 3);
        Near(offset, c.Position - c.Target);

        // a pan up the screen aims at a point of the plane through the camera, square to the view
        Vector3 view = c.Target - c.Position, from = c.Position;
        target = c.Target;
        c.MoveTargetOnPlane(0, 100);
        // Scaling the target's shift so that its Y part is -1 gives the aimed point; minus the old
        // camera position, it must be square to the view.
        Vector3 aim = (-1 / (c.Target - target).Y) * (c.Target - target) - from;
        Assert.Equal(0, view.X * aim.X + view.Y * aim.Y + view.Z * aim.Z, 1);
        c.Rotate(0, 0);   // a level view: the pan goes up
        target = c.Target;
        c.MoveTargetOnPlane(0, 100);
        Near(target + new Vector3(0, 0, -1), c.Target);
    }
}
