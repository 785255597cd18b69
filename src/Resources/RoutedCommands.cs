/*
 * Declares three shared routed commands for navigation, maximize and minimize. They hold no logic,
 * so a command binding on an element in the route must supply the handlers.
 */
using System.Windows.Input;

namespace SPA.Resources {
    public static class RoutedCommands {
        public static RoutedCommand NavigationRequestCommand = new RoutedCommand("NavigationRequestCommand", typeof(RoutedCommands));
        public static RoutedCommand MaximizeWindowCommand = new RoutedCommand("MaximizeWindowCommand", typeof(RoutedCommands));
        public static RoutedCommand MinimizeWindowCommand = new RoutedCommand("MinimizeWindowCommand", typeof(RoutedCommands));
    }
}
