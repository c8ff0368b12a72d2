namespace ProvisionClient {
    // Gives back the element it is made with as Header.
    class X<T>{
        public T Header;

        public X(T header){
            Header = header;
        }
    }
}
