using System;
using IBM.WMQ;
using obveza.Crypto;
using obveza.Mq;

namespace obveza.IbmMqTransport
{
    // класс для создания объектов для взаимодействия с IBM MQ
    public class MqManagerFactory
    {
        /// <summary>Инициализация фабрики</summary>
        /// <param name="parameters">Параметры соединения</param>
        public MqManagerFactory(MqConnectionParameters parameters)
        {
            // запоминаем параметры соединения
            _host = parameters.Host;
            // Host, port and channel are copied here, so later changes to the parameters object do
            // not reach this factory. The parameters must not be null.
            _port = parameters.Port;
            _channel = parameters.ChannelName;
        }

        /// <summary>Создать объкт соединения с IBM MQ без аутентификации</summary>
        /// <param name="queueManagerName">имя менеджера очередей</param>
        /// <returns></returns>
        public MQQueueManager CreateQueueManager(string queueManagerName)
        {
            // MQEnvironment is process-wide static state. The static lock keeps the three settings
            // and the queue manager construction together, so another factory instance cannot
            // change the host between them.
            lock (_mqEnvironmentLock)
            {
                // установливаем общие параметры подключения
                InitMqEnvironment();

                // и создаем объект менеджера очередей
                return new MQQueueManager(queueManagerName);
            }
        }

        /// <summary>Создать объкт соединения с IBM MQ с аутентификацией</summary>
        /// <param name="parameters">параметры соединения</param>
        /// <returns>объект соединения с IBM MQ</returns>
        public MQQueueManager CreateQueueManager(MqConnectionParameters parameters)
        {
            // This is built outside the lock because it does not touch MQEnvironment. When
            // authentication is off it stays empty, and the manager connects without credentials.
            var properties = new System.Collections.Hashtable();

            // если аутентификация включена то задаем параметры аутентификации
            if (parameters.IsAuthenticationEnabled)
            {
                // Login and password are held encrypted in the parameters and are decrypted only
                // here, at connect time.
                properties.Add(MQC.USER_ID_PROPERTY, CryptoHelper.Decrypt(parameters.Login));
                properties.Add(MQC.PASSWORD_PROPERTY, CryptoHelper.Decrypt(parameters.Password));
            }
            lock (_mqEnvironmentLock)
            {
                // установливаем общие параметры подключения
                InitMqEnvironment();

                // и создаем объект менеджера очередей
                return new MQQueueManager(parameters.QueueManager, properties);
            }
        }


        /// <summary>Устаналивает статические настройки подключения IBM MQ</summary>
        private void InitMqEnvironment()
        {
            // установка адреса сервера
            MQEnvironment.Hostname = _host;

            // и порта
            MQEnvironment.Port = _port;

            // и имени канала
            MQEnvironment.Channel = _channel;
        }

        // сервер
        private readonly string _host;

        // порт
        private readonly int _port;

        // имя канала
        private readonly string _channel;

        // объект для сихронизации инициализации статических настроек IBM MQ
        static private readonly Object _mqEnvironmentLock = new Object();
    }
}
