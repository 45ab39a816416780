/*
 * Checks the MvvmTools commands and CommandLineHelper. ManualCommand must run its action, ask its
 * check on each CanExecute and raise CanExecuteChanged after Update. The generic commands must
 * convert a text parameter to their type, and Command.Update must work without a dispatcher.
 * CommandLineHelper must find switch values and split pairs on chosen separators. Each test builds
 * its own objects.
 */
using System.Collections.Generic;
using System.Windows;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Xunit;

namespace Tests.SeldavexMvvmTools
{
    public class CommandTests
    {
        [Fact]
        public void ManualCommandRunsAndAsksItsCheckAndRaisesOnUpdate()
        {
            var runs = 0;
            var allowed = false;
            var raised = 0;
            var command = new ManualCommand(() => runs++, () => allowed);
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            // The check is asked again on every call, so flipping allowed changes the answer
            // without calling Update.
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            command.Update();
            Assert.Equal(1, runs);
            // Exactly one raise: the one from Update. Flipping allowed and executing raised none.
            Assert.Equal(1, raised);
            // A ManualCommand built without a check can always execute.
            Assert.True(new ManualCommand(() => { }).CanExecute(null));
        }

        [Fact]
        public void GenericManualCommandPassesTheParameterToActionAndCheck()
        {
            var received = 0;
            var command = new GenericManualCommand<int>(step => received += step, step => step > 0);

            Assert.False(command.CanExecute(-1));
            // The text "2" is converted to 2 before the check sees it.
            Assert.True(command.CanExecute("2"));
            command.Execute(3);
            command.Execute("4");   // a CommandParameter written in XAML arrives as text
            // 3 plus the converted "4" gives 7.
            Assert.Equal(7, received);
        }

        [Fact]
        public void GenericCommandConvertsItsParameter()
        {
            Point received = default;
            // The text "1,2" is converted to the Point (1, 2).
            new GenericCommand<Point>(p => received = p).Execute("1,2");
            Assert.Equal(new Point(1, 2), received);
        }

        [Fact]
        public void CommandUpdateWithoutADispatcherRequeriesOnTheCallingThread()
        {
            // The tests' application has no dispatcher, as a host without a UI.
            new Command(() => { }).Update();
        }

        [Fact]
        public void CommandLineValueFollowsItsPrefixedSwitch()
        {
            // The Studio's "-decrypt" reads its files as cmdHelper["in"] and cmdHelper["out"].
            var cmdHelper = new CommandLineHelper(new[] { "SelviTix.Studio.exe", "-decrypt", "-in", "a.dat", "/out", "b.dat", "-password=pw" });
            // A switch may start with '-' or '/' and takes the next argument as its value.
            // "-password=pw" carries its value after '='.
            Assert.Equal("a.dat", cmdHelper["in"]);
            Assert.Equal("b.dat", cmdHelper["out"]);
            Assert.Equal("pw", cmdHelper["password"]);
        }

        [Fact]
        public void CommandStringValuesKeepTheirDashesAndSlashes()
        {
            var cmdHelper = new CommandLineHelper(new string[0]);
            var parsed = new List<string>();
            // Values follow '=' or ':' and keep their inner dashes and slashes. A switch with no
            // value gets an empty value.
            cmdHelper.Parse("/in=my-file.dat -out:C:/data/b.dat -verbose", (arg, value) => { parsed.Add(arg + "=" + value); return null; });
            Assert.Equal(new[] { "in=my-file.dat", "out=C:/data/b.dat", "verbose=" }, parsed);

            // The EPROM writer's form: ',' and ';' between pairs.
            parsed.Clear();
            cmdHelper.Separators = new[] { ',', ';' };
            // The space after the comma does not become part of the name "ProductId".
            cmdHelper.Parse("Device=DevId, ProductId=12;Serial=AB-1", (arg, value) => { parsed.Add(arg + "=" + value); return null; });
            Assert.Equal(new[] { "Device=DevId", "ProductId=12", "Serial=AB-1" }, parsed);
        }
    }
}
