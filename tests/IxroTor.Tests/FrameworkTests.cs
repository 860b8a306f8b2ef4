/*
 * Checks the exported host callbacks in two cases. With an HPANACTION that holds no action, they
 * return fixed defaults. With the action the task installs on the map window, they forward to that
 * action, until utsDeleteAction clears the task's current action.
 */
using System.Drawing;
using Xunit;

namespace IxroTor.Tests
{
    [Collection("task")]
    public class FrameworkTests
    {
        private readonly TaskFixture fixture;

        public FrameworkTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void HostCallbacksReachTheCurrentActionOrAnswerTheirDefaults()
        {
            HPANACTION none = new HPANACTION();
            // Defaults without an action: closing is allowed (1), the select type is 1, and a pick
            // is answered with 0.
            Assert.Equal(1, utsExpPanAction.utsCanClose(none));
            Assert.Equal(1, utsExpPanAction.utsGetSelectObjectType(none));
            Assert.Equal(0, utsExpPanAction.utsSelectObject(none, 0));

            Assert.NotEqual(0, fixture.Task.GetAction(MyTask.CMB_SELECT_CONTOURS));
            HPANACTION hact = (HPANACTION)fixture.Task.MapWindow.Action;
            Assert.Same(fixture.Task.FAction, hact.action);
            utsExpPanAction.utsSetup(hact);
            // A pick of nothing is answered by the contour action itself.
            Assert.Equal(1, utsExpPanAction.utsSelectObject(hact, 0));

            utsExpPanAction.utsDeleteAction(hact);
            Assert.Null(fixture.Task.FAction);
        }
    }
}
