/*
 * Registers the authentication service, the user service and the user repository with Autofac,
 * each created once per lifetime scope.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Users, their passwords and the check of Basic credentials.
    /// </summary>
    internal class AuthModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // global:: is needed because inside this namespace, Services would otherwise resolve
            // to LongTermDatabaseService.Services.
            builder.RegisterType<AuthenticationService>().As<global::Services.Common.Authorization.IAuthenticationService>().InstancePerLifetimeScope();
            builder.RegisterType<UserService>().As<IUserService>().InstancePerLifetimeScope();
            builder.RegisterType<UserRepository>().As<IUserRepository>().InstancePerLifetimeScope();
        }
    }
}
