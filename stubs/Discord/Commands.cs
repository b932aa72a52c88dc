/*
 * Replaces Discord.Net's Discord.Commands: a text-command service. AddModulesAsync finds the
 * ModuleBase<T> classes of an assembly and their [Command] methods by reflection; ExecuteAsync
 * matches the command name after the prefix (case-insensitive), binds the arguments (words or
 * "quoted text", [Remainder] takes the rest, optional parameters take their defaults, values
 * converted to the parameter's type), creates the module with its constructor's services, runs
 * the method (RunMode.Async on another task) and raises CommandExecuted with the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Discord.WebSocket;

namespace Discord.Commands
{
    public enum RunMode { Default, Sync, Async }

    public enum CommandError { UnknownCommand, ParseFailed, BadArgCount, Exception }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CommandAttribute : Attribute
    {
        public string Text { get; }
        public RunMode RunMode { get; set; } = RunMode.Default;
        public CommandAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class RemainderAttribute : Attribute { }

    public interface IResult
    {
        CommandError? Error { get; }
        string ErrorReason { get; }
        bool IsSuccess { get; }
    }

    public class ExecuteResult : IResult
    {
        public CommandError? Error { get; }
        public string ErrorReason { get; }
        public Exception Exception { get; }
        public bool IsSuccess => !Error.HasValue;

        private ExecuteResult(CommandError? error, string reason, Exception e = null) { Error = error; ErrorReason = reason; Exception = e; }
        public static ExecuteResult FromSuccess() { return new ExecuteResult(null, null); }
        public static ExecuteResult FromError(CommandError error, string reason) { return new ExecuteResult(error, reason); }
        public static ExecuteResult FromError(Exception e) { return new ExecuteResult(CommandError.Exception, e.Message, e); }
        public override string ToString() { return IsSuccess ? "Success" : $"{Error}: {ErrorReason}"; }
    }

    public interface ICommandContext
    {
        IGuild Guild { get; }
        IMessageChannel Channel { get; }
        IUser User { get; }
        IUserMessage Message { get; }
    }

    public class SocketCommandContext : ICommandContext
    {
        public DiscordSocketClient Client { get; }
        public SocketGuild Guild { get; }
        public ISocketMessageChannel Channel { get; }
        public SocketUser User { get; }
        public SocketUserMessage Message { get; }

        IGuild ICommandContext.Guild => Guild;
        IMessageChannel ICommandContext.Channel => Channel;
        IUser ICommandContext.User => User;
        IUserMessage ICommandContext.Message => Message;

        public SocketCommandContext(DiscordSocketClient client, SocketUserMessage msg)
        {
            Client = client;
            Guild = (msg.Channel as SocketGuildChannel)?.Guild;
            Channel = msg.Channel;
            User = msg.Author;
            Message = msg;
        }
    }

    internal interface IModuleBase
    {
        void SetContext(ICommandContext context);
    }

    public abstract class ModuleBase<T> : IModuleBase where T : class, ICommandContext
    {
        public T Context { get; private set; }

        void IModuleBase.SetContext(ICommandContext context)
        {
            Context = context as T ?? throw new InvalidOperationException($"Invalid context type. Expected {typeof(T).Name}, got {context.GetType().Name}.");
        }

        protected virtual Task<IUserMessage> ReplyAsync(string message = null, bool isTTS = false, Embed embed = null, MessageComponent components = null, Embed[] embeds = null)
        {
            return Context.Channel.SendMessageAsync(message, isTTS, embed, components, embeds);
        }
    }

    public class CommandInfo
    {
        public string Name { get; }
        public RunMode RunMode { get; }
        internal MethodInfo Method { get; }
        public IReadOnlyList<ParameterInfo> Parameters { get; }

        internal CommandInfo(string name, RunMode runMode, MethodInfo method)
        {
            Name = name; RunMode = runMode; Method = method; Parameters = method.GetParameters();
        }

        public override string ToString() { return Name; }
    }

    public class CommandService
    {
        private readonly List<CommandInfo> _commands = new List<CommandInfo>();
        private readonly HashSet<Type> _modules = new HashSet<Type>();

        public event Func<Optional<CommandInfo>, ICommandContext, IResult, Task> CommandExecuted;

        public IEnumerable<CommandInfo> Commands { get { lock (_commands) return _commands.ToList(); } }

        public Task AddModulesAsync(Assembly assembly, IServiceProvider services)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && t.IsClass && IsModule(t)))
            {
                lock (_commands)
                {
                    if (!_modules.Add(type))
                        continue;
                    foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        var attr = m.GetCustomAttribute<CommandAttribute>();
                        if (attr != null && (m.ReturnType == typeof(void) || typeof(Task).IsAssignableFrom(m.ReturnType)))
                            _commands.Add(new CommandInfo(attr.Text, attr.RunMode, m));
                    }
                }
            }
            return Task.CompletedTask;
        }

        private static bool IsModule(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ModuleBase<>))
                    return true;
            return false;
        }

        public async Task<IResult> ExecuteAsync(ICommandContext context, int argPos, IServiceProvider services)
        {
            string input = context.Message.Content.Substring(argPos).TrimStart();
            var matches = Commands.Where(c => input.StartsWith(c.Name, StringComparison.OrdinalIgnoreCase)
                && (input.Length == c.Name.Length || char.IsWhiteSpace(input[c.Name.Length]))).ToList();
            if (matches.Count == 0)
                return await Finish(Optional<CommandInfo>.Unspecified, context, ExecuteResult.FromError(CommandError.UnknownCommand, "Unknown command."));

            IResult failure = null;
            CommandInfo failed = null;
            // Candidates are tried from most parameters down, and the first one that binds runs;
            // Discord.Net instead ranks them by priority and by how well their arguments parse.
            foreach (var cmd in matches.OrderByDescending(c => c.Parameters.Count))
            {
                failure = Bind(cmd, input.Substring(cmd.Name.Length), out var args);
                failed = cmd;
                if (failure != null)
                    continue;
                if (cmd.RunMode == RunMode.Async)
                {
                    _ = Task.Run(() => Run(cmd, context, args, services));
                    return ExecuteResult.FromSuccess();
                }
                return await Run(cmd, context, args, services);
            }
            return await Finish(failed, context, failure);
        }

        // Fills the method's arguments from the text after the command name; null when it fits
        private static IResult Bind(CommandInfo cmd, string text, out object[] args)
        {
            args = new object[cmd.Parameters.Count];
            int pos = 0;
            for (int i = 0; i < args.Length; i++)
            {
                var p = cmd.Parameters[i];
                while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
                if (pos >= text.Length)
                {
                    if (!p.IsOptional)
                        return ExecuteResult.FromError(CommandError.BadArgCount, "The input text has too few parameters.");
                    args[i] = p.DefaultValue;
                    continue;
                }
                string word;
                if (p.GetCustomAttribute<RemainderAttribute>() != null)
                {
                    word = text.Substring(pos).TrimEnd();
                    pos = text.Length;
                }
                else if (text[pos] == '"')
                {
                    int end = text.IndexOf('"', pos + 1);
                    if (end < 0)
                        return ExecuteResult.FromError(CommandError.ParseFailed, "A quoted parameter is incomplete.");
                    word = text.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                }
                else
                {
                    int start = pos;
                    while (pos < text.Length && !char.IsWhiteSpace(text[pos])) pos++;
                    word = text.Substring(start, pos - start);
                }
                try
                {
                    args[i] = p.ParameterType == typeof(string) ? word
                        : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, word, true)
                        : TypeDescriptor.GetConverter(p.ParameterType).ConvertFromString(null, CultureInfo.InvariantCulture, word);
                }
                catch (Exception)
                {
                    return ExecuteResult.FromError(CommandError.ParseFailed, $"Failed to parse {p.ParameterType.Name}.");
                }
            }
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            return pos < text.Length ? ExecuteResult.FromError(CommandError.BadArgCount, "The input text has too many parameters.") : null;
        }

        private async Task<IResult> Run(CommandInfo cmd, ICommandContext context, object[] args, IServiceProvider services)
        {
            IResult result;
            object module = null;
            try
            {
                module = CreateModule(cmd.Method.DeclaringType, services);
                ((IModuleBase)module).SetContext(context);
                if (cmd.Method.Invoke(module, args) is Task task)
                    await task;
                result = ExecuteResult.FromSuccess();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                // A failure goes to standard error here, whereas Discord.Net reports it through
                // the command service's Log event.
                Console.Error.WriteLine($"[Discord.Commands] {cmd.Name} failed: {e}");
                result = ExecuteResult.FromError(e);
            }
            finally
            {
                (module as IDisposable)?.Dispose();
            }
            return await Finish(cmd, context, result);
        }

        // The public constructor with the most parameters, each taken from the services
        private static object CreateModule(Type type, IServiceProvider services)
        {
            // Takes the constructor with the most parameters, whereas Discord.Net throws when a
            // module has more than one public constructor; no properties are filled from the
            // services either, while Discord.Net also injects public settable ones.
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(IServiceProvider) ? services
                : services?.GetService(p.ParameterType) ?? throw new InvalidOperationException($"Failed to create \"{type.FullName}\", dependency \"{p.ParameterType.Name}\" was not found.")).ToArray();
            return ctor.Invoke(args);
        }

        private async Task<IResult> Finish(Optional<CommandInfo> cmd, ICommandContext context, IResult result)
        {
            var handlers = CommandExecuted;
            if (handlers != null)
            {
                foreach (Func<Optional<CommandInfo>, ICommandContext, IResult, Task> h in handlers.GetInvocationList())
                {
                    try { await h(cmd, context, result); }
                    catch (Exception e) { Console.Error.WriteLine($"[Discord.Commands] CommandExecuted handler failed: {e}"); }
                }
            }
            return result;
        }
    }

    public static class MessageExtensions
    {
        public static bool HasCharPrefix(this IUserMessage msg, char c, ref int argPos)
        {
            var text = msg.Content;
            if (string.IsNullOrEmpty(text) || text[0] != c)
                return false;
            argPos = 1;
            return true;
        }

        // "<@id> " or "<@!id> " of the given user, followed by a space
        public static bool HasMentionPrefix(this IUserMessage msg, IUser user, ref int argPos)
        {
            var text = msg.Content;
            if (user == null || string.IsNullOrEmpty(text) || !text.StartsWith("<@"))
                return false;
            int end = text.IndexOf('>');
            if (end < 0 || text.Length < end + 2 || text[end + 1] != ' ')
                return false;
            if (!ulong.TryParse(text.Substring(2, end - 2).TrimStart('!'), out var id) || id != user.Id)
                return false;
            argPos = end + 2;
            return true;
        }
    }
}
