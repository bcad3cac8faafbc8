/*
 * Self-referencing generic base that gives each factory type its own static instance and
 * configuration. FactoryInstance returns the instance or throws the stored load exception, while
 * IsInstanceAvailable checks without throwing. The one-argument form fixes the configuration to
 * DefaultFactoryTypeProvider.
 */
using System;

namespace Privobex.Factories
{
    public abstract class AbstractFactoryBase<TFactory, TFactoryConfig>
        where TFactory : AbstractFactoryBase<TFactory, TFactoryConfig>
        where TFactoryConfig : IFactoryTypeProvider, new()
    {
        /// <summary>
        /// Statics belong to each closed generic type, so every TFactory and TFactoryConfig pair
        /// keeps separate values.
        /// </summary>
        private static readonly TFactoryConfig config;
        private static readonly TFactory instance;
        private static readonly Exception loadException;


        protected AbstractFactoryBase()
        {
        }

        protected static TFactory FactoryInstance
        {
            get
            {
                if (instance == null)
                    throw loadException;
                return instance;
            }
        }
        protected static bool IsInstanceAvailable
        {
            get { return instance != null; }
        }

    }

    public abstract class AbstractFactoryBase<TFactory> : AbstractFactoryBase<TFactory, DefaultFactoryTypeProvider>
        where TFactory : AbstractFactoryBase<TFactory>
    {
        protected AbstractFactoryBase()
            : base()
        {
        }
    }
}
